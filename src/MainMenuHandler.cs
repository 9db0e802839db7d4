/*
 * Main menu whose buttons each fade the menu out before acting. Play queues a scene load of
 * m_CurrentDemoLevel and signals the "MenuEnded" game-flow event. Options finishes the current
 * flow section and goes to "options". Exit quits through the boot loader.
 */
using UnityEngine;
using Discord;

public class MainMenuHandler : MenuHandler 
{
	public string m_CurrentDemoLevel = "TestLevel1";

	public MainMenuHandler()
	{
	}

	public override void OnMenuClick(string name)
	{
		if (name.Equals("Play"))
		{
			FadeCloseMenuThenHandle(new VoidDelegate (GotoPlaySection));
		}
		else if (name.Equals("Options"))
		{
			FadeCloseMenuThenHandle(new VoidDelegate (GotoOptionsSection));
		}
		else if (name.Equals("Exit"))
		{
			FadeCloseMenuThenHandle(new VoidDelegate (CloseApplication));
		}
	}

	public void GotoPlaySection()
	{
		LaunchController.AddLaunchCommand(new Discord.Launch.LoadScene(m_CurrentDemoLevel));
		GameFlow.SignalEvent("MenuEnded");
	}

	public void GotoOptionsSection()
	{
		GameFlowController.FinishAndGotoSection("options");
	}

	public void CloseApplication()
	{
		BootLoaderMonoBehaviour.QuitApplication();
	}
}
