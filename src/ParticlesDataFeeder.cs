/*
 * Tunes a particle system from a value stored in the nearest player's data under m_DataFeeder.
 * Start, only after boot, reads that value, picks the matching ParticleSetup, and replaces the
 * emission bursts and gravity modifier. If m_AutoPlay is set, it then plays the system one frame
 * later. Without a player or a matching setup, the system is left unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ParticlesDataFeeder : MonoBehaviour {	

	[System.Serializable]
	public class ParticleSetup
	{
		public float m_MinimumValue;
		public float m_GravityModifier;
		public short m_EmissionBurstsMin;
		public short m_EmissionBurstsMax;
	}

	public string m_DataFeeder;
	public ParticleSetup[] m_Setups;
	public bool m_AutoPlay = true;

	ParticleSetup GetSetup(float value)
	{
		// Returns the last setup in array order whose minimum is at most value, so ascending
		// minima pick the highest band reached: minima 0, 10, 20 with value 15 give the second.
		// Returns null when the array is null or no minimum is met.
		ParticleSetup ret = null;
		if(m_Setups != null)
		{
			int count = m_Setups.Length;
			for(int i = 0; i < count; i ++)
			{
				if(value >= m_Setups[i].m_MinimumValue)
				{
					ret = m_Setups[i];
				}
			}
		}
		return ret;
	}

	void SetupParticle(ParticleSystem system)
	{
		float value = 0;

		var holder = PlayerSessionManager.GetNearestPlayer(transform.position);
		if(holder != null)
		{
			if(holder.Data.ContainsFloat(m_DataFeeder))
			{
				value = holder.Data.GetFloat(m_DataFeeder);
			}
			else
			{
				// When no float exists under the key, falls back to the integer entry, converted
				// to float.
				value = holder.Data.GetInt(m_DataFeeder);
			}

			var setup = GetSetup(value);
			if(setup != null)
			{
				var emission = system.emission;
				// Replaces all existing bursts with one burst whose count ranges from the setup's
				// min to max.
				emission.SetBursts(new ParticleSystem.Burst[1]
				{
					new ParticleSystem.Burst()
					{
						minCount = setup.m_EmissionBurstsMin,
						maxCount = setup.m_EmissionBurstsMax
					}
				});

				var main = system.main;
				main.gravityModifier = setup.m_GravityModifier;
			}
		}
	}

	void Start()
	{
		if(BootLoader.Booted)
		{
			var particle = GetComponent<ParticleSystem>();
			if(particle != null)
			{
				SetupParticle(particle);
				if (m_AutoPlay)
				{
					StartCoroutine(AutoPlay(particle));
				}
			}
		}
	}

	IEnumerator AutoPlay(ParticleSystem system)
	{
		yield return null;
		system.Play();
	}
}
