/*
 * While the player is inside its trigger, shows ObjectToActivate and restores the wind volume's
 * original m_Wind; on exit it zeroes the wind and hides the object. Start records that original
 * wind and hides the object. m_PlayerInside stops repeated enter or exit events from reapplying.
 */
using UnityEngine;
using Discord;

public class ObjectActivator : MonoBehaviour {

	public GameObject ObjectToActivate;
	bool m_PlayerInside = false;
	public GameObject m_WindObject;
	WindVolume m_WindV;
	Vector3 m_OriginalWindValue;

	void Start()
	{
		m_WindV = m_WindObject.GetComponent<WindVolume>();
		m_OriginalWindValue = m_WindV.m_Wind;
		ObjectToActivate.SetActive(false);
	}


	void OnTriggerEnter(Collider other) {
		if(other.CompareTag("Player")&& m_PlayerInside == false)
		{
		ObjectToActivate.SetActive(true);
			m_WindV.m_Wind = m_OriginalWindValue;
			m_PlayerInside = true;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if(other.CompareTag("Player") && m_PlayerInside == true)
		{
			m_WindV.m_Wind = VectorUtils.zero3;
			ObjectToActivate.SetActive(false);
			m_PlayerInside = false;
		}
	}
}
