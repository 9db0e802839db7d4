/*
 * Runs a confirmation prompt that pauses the game while it is open. Exit fades the menu out, stops
 * all sounds and then closes every menu and returns to the main menu. Back raises the menu
 * manager's cancel event, and OnMenuCancel unpauses and closes this prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using Discord;

public class PromptMenuHandler : MenuHandler
{

    public GameObject m_PauseMenuPrefab = null;
    
    public override void OnMenuOpen()
    {
    	PauseManager.PauseGame(this);
    }
    
    public override void OnMenuClick(string name)
    {
        if (name.Equals("Exit"))
        {
        	FadeCloseMenuThenHandle(ReturnToMainMenu);
            AkSoundEngine.StopAll();
        }
        else if(name.Equals("Back"))
        {
            Singleton<MenuManager>.Instance.SignalCancelEvent();
        }
    }

    public override bool OnMenuCancel()
    {
        ReturnToPauseMenu();
        return true;
    }

    public void ReturnToMainMenu()
    {
    	MenuManager.CloseAllMenus();
        PlayStateMk2.Instance.ReturnToMainMenu();
	}

    public void ReturnToPauseMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    public override void OnMenuClose()
    {
        PauseManager.UnPause(this);
    }
}
