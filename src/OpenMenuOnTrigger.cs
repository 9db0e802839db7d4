/*
 * Opens m_MessageToShow on a new menu layer for the player whose object enters the trigger, at
 * most m_NumberOfDisplays times and never while paused.
 */
using UnityEngine;
using Discord;

public class OpenMenuOnTrigger : ExtendedMonoBehaviour 
{
	public GameObject m_MessageToShow;
	public int m_NumberOfDisplays = 1;
	int m_CurrentDisplays;

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player") && !PauseManager.IsGamePaused 
			&& m_CurrentDisplays < m_NumberOfDisplays)
		{
			m_CurrentDisplays++;
			var player = PlayerSessionManager.GetPlayerFromObject(other.gameObject, false);
			MenuManager.OpenPlayerMenu(
				m_MessageToShow,
				player,
				MenuOpenBehavior.addToNewLayer
			);
		}
	}
}
