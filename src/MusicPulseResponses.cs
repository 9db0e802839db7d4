/*
 * Two pulse responses react to a music pulse source. One plays optional particle systems on the
 * pre-trigger and trigger callbacks. The other, on a pre-trigger, sets a light oscillator to a
 * chosen beat quantisation for m_Duration seconds and then sets it to NumQuantisations.
 */
using UnityEngine;
using System.Collections;
using System;
using Discord;

public class ParticlePlayResponder : MusicPulseResponse
{
	public ParticleSystem m_PreParticles;
	public ParticleSystem m_Particles;
	
	public override void OnPreTrigger( MusicPulseSource source, int note )
	{
		if( m_PreParticles )
		{
			m_PreParticles.Play();
		}
	}
	
	public override void OnTrigger( MusicPulseSource source, int note )
	{
		if( m_Particles )
		{
			m_Particles.Play();
		}
	}
}

public class OscillatorResponse : MusicPulseResponse
{
	public LightOscillator m_Oscillator;
	public BeatQuantisation m_Quantisation = BeatQuantisation.Half;
	public float m_Duration = 2.0f;
	
	public override void OnPreTrigger( MusicPulseSource source, int note )
	{
		// cancel if it's currently doing something
		StopAllCoroutines();
		// Because of the restart above, each pre-trigger begins a new full m_Duration window, and
		// only one timer is ever running.
		StartCoroutine( OscillateForAWhile() );
	}
	
	IEnumerator OscillateForAWhile()
	{
		m_Oscillator.m_Frequency = m_Quantisation;
		
			
		yield return YieldUtils.Seconds( m_Duration );
		
		m_Oscillator.m_Frequency = BeatQuantisation.NumQuantisations;
		
		yield break;
	}
}
