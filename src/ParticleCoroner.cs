using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ParticleCoroner : MonoBehaviour {

	ParticleSystem m_Particle;
	/// <summary>
	/// After boot, each enable waits for the particle system's main duration, or zero without one,
	/// then returns this object to ObjectPoolManager.
	/// </summary>
	void OnEnable()
	{
		if(BootLoader.Booted)
		{
			if(m_Particle == null)
			{
				m_Particle = GetComponent<ParticleSystem>();
			}
			StartCoroutine(WaitAndDestroy());       
		}
	}

	IEnumerator WaitAndDestroy()
	{
		yield return YieldUtils.Seconds(m_Particle != null 
			? m_Particle.main.duration 
			: 0);
		ObjectPoolManager.Push(gameObject);
	}
}
