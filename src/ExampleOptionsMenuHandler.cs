/*
 * Clicking Back signals the menu manager's cancel event instead of navigating directly. The cancel
 * handler fades the menu out and then returns to the main menu section.
 */
using UnityEngine;

using Discord;

public class ExampleOptionsMenuHandler : MenuHandler
{
    public override bool OnMenuCancel()
    {
        FadeCloseMenuThenHandle(GotoMainMenuSection);
        return true;
    }
    
    public override void OnMenuClick(string name)
    {
        if(name.Equals("Back"))
        {
            Singleton<MenuManager>.Instance.SignalCancelEvent();
        }
    }

    public void GotoMainMenuSection()
    {
        GameFlowController.FinishAndGotoSection("main menu");
    }
}
