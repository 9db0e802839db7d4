/*
 * Cancel and the Back button both fade the menu out and then signal the GotoMainMenu game-flow
 * event. OnMenuCancel returns true.
 */
using UnityEngine;

using Discord;

public class SimpleOptionsMenuHandler : MenuHandler
{
    public override bool ContainsSelectables()
    {
        return true;
    }
    
    public override bool OnMenuCancel()
    {
        FadeCloseMenuThenHandle(GotoMainMenu);
        return true;
    }

    public override void OnMenuClick(string name)
    {
        if(name.Equals("Back"))
        {
            FadeCloseMenuThenHandle(GotoMainMenu);
        }
    }

    public void GotoMainMenu()
    {
        GameFlow.SignalEvent("GotoMainMenu", this);
    }
}
