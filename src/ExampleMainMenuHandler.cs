/*
 * Handles main menu clicks by button name. Play, Options and Exit each signal the button-pressed
 * event, then fade the menu out before running the matching action; other names are ignored.
 */
using UnityEngine;

using System;

using Discord;
using Discord.Launch;

public class ExampleMainMenuHandler : MenuHandler
{
    private GameEvent m_ButtonPressed = new GameEvent();

    public override void OnMenuClick(string name)
    {
        if(name.Equals("Play"))
        {
            m_ButtonPressed.Signal();
            FadeCloseMenuThenHandle(GotoPlaySection);
        }
        else if (name.Equals("Options"))
        {
            m_ButtonPressed.Signal();
            FadeCloseMenuThenHandle(GotoOptionsSection);
        }
        else if (name.Equals("Exit"))
        {
            m_ButtonPressed.Signal();
            FadeCloseMenuThenHandle(CloseApplication);
        }
    }

    public void GotoPlaySection()
    {
        // The ExampleLevel scene load is added as a launch command before the section is finished
        // and play is entered.
        LaunchController.AddLaunchCommand(new LoadScene("ExampleLevel"));
        GameFlowController.FinishAndGotoSection("play");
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
