/*
 * Extends the coin minion spawner so that its minions stay hidden until popped. When the level
 * loads, it places a main particle at the child named Scaler and, for each nested prefab found
 * from this object, hides that object and places a sub particle at its position. A pop plays the
 * main particle, reactivates each hidden object and plays its sub particle.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class TriggerMinionSpawner : CoinMinionSpawner
{
	public ParticleSystem m_SubParticleEffect;
	public ParticleSystem m_MainParticleEffect;

	private ParticleSystem m_mainParticle;
	
	/// <summary>
	/// Parallel lists: m_subParticles[i] was created at m_children[i]'s position, so both must keep
	/// the same order and length.
	/// </summary>
	private List<GameObject> m_children = new List<GameObject>();
	private List<ParticleSystem> m_subParticles = new List<ParticleSystem>();
	
	protected override void OnEnable ()
	{
		if(BootLoader.Booted == false)
		{
			return;
		}
		
		base.OnEnable ();
		
		GameFlow.ListenForEvent ("LevelLoaded", this, OnLevelLoadedEvent);
	}
	
	private void OnLevelLoadedEvent(Object context)
	{
		SetupFromScene();
	}
	
	private void SetupFromScene()
	{
		if(m_MainParticleEffect != null)
		{
			Transform scaler = transform.Find("Scaler");
			if(scaler != null)
			{
				m_mainParticle = Instantiate(m_MainParticleEffect, scaler.position, m_MainParticleEffect.transform.rotation);
			}
        }
		
		if(m_SubParticleEffect != null)
		{
			Quaternion rotation = m_SubParticleEffect.transform.rotation;
			var nestedPrefabs = TempObjects.Get<List<NestedPrefab>>();
			BranchRootMarker.GetComponentsFromBranchRoot(transform, nestedPrefabs, true);
			int childCount = nestedPrefabs.Count;

			for(int i = 0; i < childCount; ++i)
			{
				// Skips this object's own parent so that it is neither hidden nor given a
				// particle.
				if(nestedPrefabs[i].gameObject != transform.parent.gameObject)
				{
					GameObject child = nestedPrefabs[i].gameObject;
					m_children.Add(child);
					child.SetActive(false);
					m_subParticles.Add(Instantiate(m_SubParticleEffect, child.transform.position, rotation));
				}
			}
			nestedPrefabs.Clear();
			// The list comes from TempObjects, so it is cleared and handed back once used.
			TempObjects.Release(nestedPrefabs);
		}
	}
	
	protected override void OnPopped ()
	{
		base.OnPopped ();
		SpawnMinions();	
	}
	
	private void SpawnMinions()
	{
		
		if(m_mainParticle != null)
		{
			m_mainParticle.Play ();
		}
		
		int childCount = m_children.Count;
		for(int i = 0; i < childCount; ++i)
		{
			
			m_children[i].SetActive(true);
			m_subParticles[i].Play ();
		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		GameFlow.StopListening(this);
	}
}
