using UnityEngine;

/// <summary>
/// Counts brick entries into this trigger on the shared WallManager; other tags are ignored.
/// </summary>
public class WallChecker : MonoBehaviour {

	public GameObject m_WallManagerObj;
	WallManager m_WallManager;
	// Use this for initialization
	void Start()
	{
		m_WallManager = m_WallManagerObj.GetComponent<WallManager>();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Brick"))
		{
			m_WallManager.m_Hits++;
		}
	}


}
