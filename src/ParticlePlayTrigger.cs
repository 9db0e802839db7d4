/*
 * Plays or stops an assigned particle system on request, and does nothing when none is assigned.
 */
using UnityEngine;
using Discord;

public class ParticlePlayTrigger : MonoBehaviour
{
	public ParticleSystem m_Particles;
	
	public void PlayParticles()
	{
		if( m_Particles )
		{
			m_Particles.Play();
		}
	}
	
	public void StopParticles()
	{
		if( m_Particles )
		{
			m_Particles.Stop();
		}
	}
}
