/*
 * Each time this component is enabled, it turns on the Spinner of every listed object, skipping
 * null or destroyed entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class SpinnerActivator : ExtendedMonoBehaviour
{
	public List<GameObject> m_SpinnersToEnable;

	private void OnEnable()
	{
		for(int i = m_SpinnersToEnable.Count, j = 0; j < i; j++)
		{
			if(m_SpinnersToEnable[j])
			{
				m_SpinnersToEnable[j].GetComponent<Spinner>().enabled = true;
			}
		}
	}
}
