/*
 * After boot, enabling this component starts an m_AttractDelay timer, after which the object tries
 * to stick to the first object held by its OnTriggerCollector; until it sticks, each object
 * reported to OnCollect is tried as well. Sticking makes the active Rigidbodies on it and its
 * parents non-kinematic. While stuck and a parent Bubble exists, it sets that Bubble's attraction
 * to m_Attraction every frame. OnSquander releases only the same target object, and OnDisable
 * resets both states.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class StickyBomb : MonoBehaviour
{
	public float	m_AttractDelay	= 5f;
	public float	m_Attraction	= 10f;

	private GameObject	m_StuckTo;
	private float		m_MaxDistance = 5f;
	private bool		m_AttractEnabled;
	private Bubble		m_Bubble;

	private void OnDisable()
	{
		m_StuckTo = null;
		m_AttractEnabled = false;
	}

	private void OnEnable()
	{
		if(BootLoader.Booted)
		{
			SphereCollider[] col = GetComponents<SphereCollider>();

			m_MaxDistance = 0f;

			for(int j = col.Length, i = 0; i < j; i++)
			{
				if(col[i].isTrigger)
				{
					m_MaxDistance = Mathf.Max(m_MaxDistance, col[i].radius);
				}
			}

			StartCoroutine(WaitAndAttract());
		}
	}

	private void AttemptAttract(object obj)
	{
		if(m_StuckTo == null)
		{
			StickTo(obj as GameObject);
		}
	}

	private void AttemptAttract()
	{
		OnTriggerCollector sensor = GetComponent<OnTriggerCollector>();

		if(sensor)
		{
			for(int i = sensor.Collection.Count, j = 0; m_StuckTo == null && j < i; j++)
			{
				AttemptAttract(sensor.Collection[j]);
			}
		}
	}

	private IEnumerator WaitAndAttract()
	{
		yield return YieldUtils.Seconds(m_AttractDelay);
		m_AttractEnabled = true;
		AttemptAttract();
	}

	private void OnCollect(object obj)
	{
		if(m_AttractEnabled)
		{
			AttemptAttract(obj);
		}
	}

	private void OnSquander(object obj)
	{
		if(ReferenceEquals(m_StuckTo, obj))
		{
			m_StuckTo = null;
		}
	}

	/// <summary>
	/// A target that is not a GameObject is stored as null, so the bodies still turn non-kinematic
	/// but KeepAttraction ends at once.
	/// </summary>
	private void StickTo(GameObject target)
	{
		List<Rigidbody> chain = TempObjects.Get<List<Rigidbody>>();

		GetComponentsInParent(false, chain);

		for(int i = chain.Count, j = 0; j < i; j++)
		{
			chain[j].isKinematic = false;
		}

		chain.Clear();

		TempObjects.Release(chain);
		
		m_StuckTo = target;

		if(m_Bubble == null)
		{
			m_Bubble = GetComponentInParent<Bubble>();
		}

		if(m_Bubble)
		{
			StartCoroutine(KeepAttraction());
		}
	}

	private IEnumerator KeepAttraction()
	{
		while(m_StuckTo != null && m_Bubble != null)
		{
			m_Bubble.m_Attraction = m_Attraction;
			yield return null;
		}
	}
}
