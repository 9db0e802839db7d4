/*
 * Checks the avatar's bubble count whenever a bubble enters this trigger. Reaching m_BubblesNeeded
 * marks success and opens a prompt menu for the nearest player; falling short opens a failure
 * menu. After success, pressing Fire1 opens the success screen once. A three-second coroutine
 * clears m_currentlyChecking, so bubbles that arrive in the meantime open no further menus.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class UnlockTransform : ExtendedMonoBehaviour
{
	public int m_CurrentBubbles = 0;
	bool m_Succeeded = false;
	bool m_Pressed = false;
	public int m_BubblesNeeded = 200;
	bool m_currentlyChecking = false;

	public GameObject m_Avatar = null;
	Scaler m_Scaler = null;

	public GameObject m_SucccessScreenPrefab = null;
	public GameObject m_FailedScreenPrefab = null;
	public GameObject m_PressAForTransform = null;

	void Start()
	{
		CheckNewAvatar ();
	}

	void Update()
	{
		if (m_Succeeded && !m_Pressed && Input.GetButtonDown("Fire1") && !PauseManager.IsGamePaused)
		{
			PlayerSession playerSession = PlayerSessionManager.GetNearestPlayer(transform.position);
			MenuManager.OpenPlayerMenu(m_SucccessScreenPrefab, playerSession, MenuOpenBehavior.addToNewLayer);
			// Keeps later Fire1 presses from opening the success screen again.
			m_Pressed = true;
		}
	}

	void OnTriggerEnter(Collider other)

	{
		// While m_currentlyChecking is set, bubble entries within three seconds of the last check
		// are ignored.
		if(other.CompareTag("Bubble") && !m_currentlyChecking && !PauseManager.IsGamePaused)
		{
			m_currentlyChecking = true;

			CheckNewAvatar ();

			// With 200 needed, a count of 200 succeeds and 199 fails. After success, neither
			// branch opens a menu.
			if (m_CurrentBubbles >= m_BubblesNeeded && !m_Succeeded)
			{
				m_Succeeded = true;
				PlayerSession playerSession = PlayerSessionManager.GetNearestPlayer(transform.position);
				MenuManager.OpenPlayerMenu(m_PressAForTransform, playerSession, MenuOpenBehavior.addToNewLayer);
			}

			else if(m_CurrentBubbles < m_BubblesNeeded && !m_Succeeded)
			{
				PlayerSession playerSession = PlayerSessionManager.GetNearestPlayer(transform.position);
				MenuManager.OpenPlayerMenu(m_FailedScreenPrefab, playerSession, MenuOpenBehavior.addToNewLayer);
			}
				

			StartCoroutine (WaitAndSwtich (3.0f));
		}
	}

	void CheckNewAvatar()
	{
		// The avatar is found by tag on every check, so a replaced avatar is picked up and its
		// active scaler's count is read fresh.
		m_Avatar = GameObject.FindWithTag("Avatar");
		
		m_Scaler = m_Avatar.GetComponent<Avatar>().ActiveScaler;
	
		m_CurrentBubbles = m_Scaler.m_BubbleCount;
	}

	IEnumerator WaitAndSwtich(float waitTime)
	{
		
		yield return YieldUtils.Seconds(waitTime);
		
		m_currentlyChecking = false;
	}
}
