/*
 * Once booted, adds m_Delta to player 0's m_Stat each time a received event equals m_Event; with
 * m_Single set, the component disables itself after the first match.
 */
using System;
using UnityEngine;
using Discord;

public class StatOnGameEvent : EventReceiverMonoBehaviour
{
	public string m_Event;
	public string m_Stat;
	public float m_Delta = 1f;
	public bool m_Single = true;

	public override void OnEvent(string value)
	{
		if(BootLoader.Booted && enabled)
		{
			PlayerSession player = PlayerSessionManager.GetPlayer(0);

			if(player != null)
			{
				if(value.Equals(m_Event))
				{
					PlayerData data = player.Data;

					data.Add(m_Stat, m_Delta);

					if(m_Single)
					{
						enabled = false;
					}
				}
			}
		}
	}
}
