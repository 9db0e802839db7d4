/*
 * Lose screen menu: Restart closes through the loading screen and restarts the level, while Quit
 * fades out and returns to the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Discord;

public class LoseScreenHandler : MenuHandler {
	public LoseScreenHandler()
	{
	}

	public override void OnMenuClick(string name)
	{
		if (name.Equals("Restart"))
		{
			GotoLoadingScreenCloseThenHandle(new VoidDelegate (RestartPlaySection));
		}
		else if (name.Equals("Quit"))
		{
			FadeCloseMenuThenHandle(new VoidDelegate (CloseApplication));
		}
	}

	public void RestartPlaySection()
	{
		PlayStateMk2.Instance.RestartLevel();
	}

	public void CloseApplication()
	{
		PlayStateMk2.Instance.ReturnToMainMenu();
	}
}
