/*
 * Sets a referenced WindVolume's wind to zero when a Brick-tagged collider enters this trigger,
 * and restores the value captured at Start when a brick leaves.
 */
using UnityEngine;
using Discord;

public class WindStopStart : MonoBehaviour
{
    public GameObject m_WindObject;
    WindVolume m_WindV;
    Vector3 m_OriginalWindValue;
	/// <summary>
	/// The flag stops repeated enters from overwriting state. One brick leaving restores the wind
	/// even while others remain inside.
	/// </summary>
	bool m_Switched = false;

    void Start()
    {
        m_WindV = m_WindObject.GetComponent<WindVolume>();
        m_OriginalWindValue = m_WindV.m_Wind;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Brick") && !m_Switched)
        {
			m_Switched = true;
			m_WindV.m_Wind = VectorUtils.zero3;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Brick") && m_Switched)
        {
			m_WindV.m_Wind = m_OriginalWindValue;
			m_Switched = false;
        }
    }
}
