/*
 * Extends the coin minion spawner so that a pop also signals a private event and plays every
 * particle system under this object, inactive ones included, once the level has loaded.
 */
using UnityEngine;
using Discord;

public class SnowMinionSpawner : CoinMinionSpawner
{
	// Use this for initialization
	protected override void Start ()
	{
		if(BootLoader.Booted == false)
		{
			return;
		}
		
		base.Start();
		
		GameFlow.ListenForEvent ("LevelLoaded", this, OnLevelLoadedEvent);
	}
	
	private void OnLevelLoadedEvent(Object context)
	{
		m_particleEffects = GetComponentsInChildren<ParticleSystem>(true);
	}
	
	protected override void OnPopped ()
	{
		base.OnPopped ();


        m_OnPopped.Signal();	
		
		// The array stays null until the LevelLoaded event has fired, so a pop before that plays
		// no particles.
		if(m_particleEffects != null)
		{
			int particleCount = m_particleEffects.Length;
			for(int i = 0; i < particleCount; ++i)
			{
				m_particleEffects[i].Play ();
			}
		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable ();
		
		GameFlow.StopListening(this);
	}
	
	private ParticleSystem[] m_particleEffects;
	
	private GameEvent m_OnPopped = new GameEvent();
}
