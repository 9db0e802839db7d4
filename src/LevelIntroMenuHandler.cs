/*
 * Intro menu that closes itself once it has been open or refocused longer than m_ViewTime seconds;
 * a value of zero or less keeps it open.
 */
using UnityEngine;
using Discord;

public class LevelIntroMenuHandler : MenuHandler 
{
	private float m_Age = 0f;

	public float m_ViewTime = 8f;

	public LevelIntroMenuHandler()
	{
	}

	public override void OnMenuOpen ()
	{
		m_Age = 0f;
	}
	
	public override void OnMenuGainFocus ()
	{
		m_Age = 0f;
	}

	private void Update()
	{
		m_Age += Time.deltaTime;

		if (m_ViewTime > 0f && m_Age > m_ViewTime)
		{
			MenuManager.CloseMenu(this);
		}
    }
}
