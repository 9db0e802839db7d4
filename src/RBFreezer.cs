/*
 * On each enable, waits m_WaitBeforeFreeze seconds and then makes the Rigidbody of every listed
 * non-null object kinematic; null entries are skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

public class RBFreezer : ExtendedMonoBehaviour 
{
	public List<GameObject> m_RBsToFreeze;
	public float m_WaitBeforeFreeze = 0.5f;
	
	void OnEnable()
	{
		StartCoroutine(WaitForBounce(m_WaitBeforeFreeze));
	}
	
	IEnumerator WaitForBounce(float waitTime)
	{
		yield return YieldUtils.Seconds(waitTime);
		
		int lim = m_RBsToFreeze.Count;
	
		for(int i = 0; i < lim; ++i)
		{
			if(m_RBsToFreeze[i])
			{	
				Rigidbody rb = m_RBsToFreeze[i].GetComponent<Rigidbody>();
				rb.isKinematic = true;
			}
		}
	}

}
