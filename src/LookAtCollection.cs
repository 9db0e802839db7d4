/*
 * Every m_UpdateDelayMin to m_UpdateDelayMax seconds, points this object's BubbleLookAt at the
 * closest object in its OnTriggerCollector's collection, passing null when the collection is
 * empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0168
#pragma warning disable 0219 

public class LookAtCollection : MonoBehaviour
{
	private Discord.OnTriggerCollector m_Collector;
	
	private BubbleLookAt m_LookAt;
	
	private float m_UpdateDelayMin = 0.2f;
	
	private float m_UpdateDelayMax = 0.5f;
	
	void OnEnable()
	{
		if(Discord.BootLoader.Booted)
			StartCoroutine(LookAtCollection_LazyUpdate());
	}
	
	/// <summary>
	/// Restarts the loop so a change is acted on at once rather than after the current wait.
	/// </summary>
	void OnCollectionChanged()
	{
		StopAllCoroutines();
		StartCoroutine(LookAtCollection_LazyUpdate());
	}
	
	IEnumerator LookAtCollection_LazyUpdate()
	{
		if(m_Collector == null)
			m_Collector = GetComponent<Discord.OnTriggerCollector>();
		
		if(m_LookAt == null)
			m_LookAt = GetComponent<BubbleLookAt>();
		
		// Ends for good if either component is missing; only OnEnable or OnCollectionChanged
		// starts it again.
		while(m_Collector && m_LookAt)
		{
			// Find the closest object to look at
			GameObject lookAtObj = null;
			float minDistanceSq = float.MaxValue;
			
			int lim = m_Collector.Collection.Count;
			for(int i = 0; i < lim; i++)
			{
				GameObject candidate = m_Collector.Collection[i];
				// Squared distances give the same order as distances.
				float distanceSq = Discord.VectorUtils.DistanceSq(candidate.transform.position, transform.position);
				if(distanceSq < minDistanceSq)
				{
					lookAtObj = candidate;
					minDistanceSq = distanceSq;
				}
			}
			
			m_LookAt.LookAtObject(lookAtObj);
			
			// Yield for a bit
			yield return Discord.YieldUtils.Seconds(m_UpdateDelayMin, m_UpdateDelayMax);
		}
	}
}
