/*
 * Drives a MusicPulseResponder from trigger-volume occupancy. When the collector's count becomes
 * occupied or empties, a coroutine waits for the next m_Quantisation boundary, pre-triggers the
 * responder, waits half a beat and then triggers it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

public class PulseResponderOnTrigger : MonoBehaviour
{
	public MusicPulseResponder m_Responder;
	
	public string[] m_Tags;
	public bool m_DoTrigger;
	
	public BeatQuantisation m_Quantisation = BeatQuantisation.Quarter;
	
	OnTriggerCollector m_Collector;
	int m_Collected;
	
	void Start()
	{
		if( BootLoader.Booted )
		{
			// Replaces any responder set in the inspector with the first one found on this object
			// or its parents.
			m_Responder = GetComponentInParent<MusicPulseResponder>();
			
			m_Collector = GetComponent<OnTriggerCollector>();
			
			if( m_Collector == null )
			{
				m_Collector = gameObject.AddComponent<OnTriggerCollector>();
			}
		}
	}
	
	void OnCollectionChanged()
	{
		if( m_Collector != null )
		{
			int collected = m_Collector.Collection.Count;
			
			// Only edges start the sequence. A count going 0 to 1 or 2 to 0 starts it; a count
			// going 1 to 2 does not.
			if( collected == 0 || m_Collected == 0 )
			{
				StartCoroutine( HandleTriggering() );
			}
			
			m_Collected = collected;
		}
	}
	
	IEnumerator HandleTriggering()
	{
		WaitForBeatQuantisation wait = MusicSync.GetWaitForIfNeeded( m_Quantisation );
		
		if( wait != null )
		{
			yield return wait;
		}
		
		// A null source and note -1 are passed because this pulse comes from occupancy rather than
		// from a music source.
		m_Responder.PreTrigger( null, -1, m_DoTrigger );
		
		yield return YieldUtils.Seconds( Singleton<MusicSync>.Instance.GetQuantisationLength( BeatQuantisation.Half ) );
		
		m_Responder.Trigger( null, -1, m_DoTrigger );
	}
}
