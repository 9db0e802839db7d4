/*
 * Forwards trigger enter and exit events from this collider to a LightWeightTriggerCollector on
 * this object or a parent, looked up on the first event and then cached.
 */
using UnityEngine;

public class AudioOnTriggerFeeder : MonoBehaviour 
{
	LightWeightTriggerCollector m_Target;
	
	void OnTriggerEnter (Collider collider)
	{
		if (m_Target == null)
		{
			m_Target = GetComponentInParent<LightWeightTriggerCollector>();
		}
		m_Target.OnTriggerEnter(collider);
	}

	void OnTriggerExit (Collider collider)
	{
		if (m_Target == null)
		{
			m_Target = GetComponentInParent<LightWeightTriggerCollector>();
		}
		m_Target.OnTriggerExit(collider);
	}
}
