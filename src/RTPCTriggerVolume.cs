/*
 * Reports changes in this volume's collected count to the shared manager for its RTPC as deltas,
 * so several volumes can add up to one total.
 */
using UnityEngine;
using Discord;

public class RTPCTriggerVolume : MonoBehaviour
{
	public string m_RTPC = string.Empty;
	
	OnTriggerCollector m_Collector;
	int m_LocallyCollected = 0; 
	
	RTPCTriggerVolumeManager m_Manager;
	
	// Use this for initialization
	void Start()
	{
		m_Manager = RTPCTriggerVolumeManager.GetManager(m_RTPC);
		m_Collector = this.GetComponent<OnTriggerCollector>();
	}
	
	void OnCollectionChanged()
	{
		int collected = (m_Collector) ? m_Collector.Collection.Count : 0;
		
		if( collected != m_LocallyCollected )
		{
			// For example, a count of 3 after a count of 1 sends +2. The local count is updated
			// even when there is no manager to tell.
			int delta = collected - m_LocallyCollected;
			
			m_LocallyCollected = collected;
			
			if( m_Manager != null )
			{
				m_Manager.UpdateCollected( delta );
			}
		}
	}
}
