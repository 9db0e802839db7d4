/*
 * Runs once at Start and multiplies this object's local scale by m_BaseParent's local scale on
 * each axis; Update does nothing.
 */
using UnityEngine;

public class AutoScaler : MonoBehaviour 
{

    public GameObject m_BaseParent;

    float m_X;
    float m_Y;
    float m_Z;

	void Start () 
    {
        // Dividing by 1/p is multiplying by p, so a scale of 2 under a parent scale of 0.5 becomes
        // 1.
        m_X = gameObject.transform.localScale.x / (1.0f / m_BaseParent.transform.localScale.x);
        m_Y = gameObject.transform.localScale.y / (1.0f / m_BaseParent.transform.localScale.y);
        m_Z = gameObject.transform.localScale.z / (1.0f / m_BaseParent.transform.localScale.z);

        gameObject.transform.localScale = new Vector3(m_X, m_Y, m_Z);
	}
	
	void Update()
    {
	
	}
}
