/*
 * Counts Bridge-tagged colliders entering this trigger by adding one to m_bridgeHits on the
 * WallManager fetched in Start; a repeated entry counts again.
 */
using UnityEngine;

#pragma warning disable 0168
#pragma warning disable 0219 

public class BridgeDetection : MonoBehaviour
{
    public GameObject m_WallManagerObj; 

    private WallManager m_WallManager;

	void Start ()
    {
        m_WallManager = m_WallManagerObj.GetComponent<WallManager>();
	}	

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Bridge"))
        {
            m_WallManager.m_bridgeHits += 1;
        }
    }
}
