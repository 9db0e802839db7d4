/*
 * Main menu handler that reports it has selectable items and maps Play, Options and Exit to a
 * signal, then a fade-out, then an action. Navigation uses named GameFlow events rather than
 * direct section changes.
 */
using UnityEngine;

using System;

using Discord;
using Discord.Launch;

public class SimpleMainMenuHandler : MenuHandler
{
    private GameEvent m_ButtonPressed = new GameEvent();

    public override bool ContainsSelectables()
    {
        return true;
    }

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
        // The destination is whatever GameFlow ties to the GotoPlay event name.
        GameFlow.SignalEvent("GotoPlay", this);
    }

    public void GotoOptionsSection()
    {
        GameFlow.SignalEvent("GotoOptions", this);
    }

    public void CloseApplication()
    {
        BootLoaderMonoBehaviour.QuitApplication();
    }
}
