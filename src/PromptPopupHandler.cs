/*
 * Shows a popup that closes itself when the game-flow event named by m_ClosingEvent fires,
 * dropping its listener before asking the menu manager to close it.
 */
using UnityEngine;
using UnityEngine.UI;
using Discord;


public class PromptPopupHandler : MenuHandler
{

    public string m_ClosingEvent;


    void OnEnable()
    {
        GameFlow.ListenForEvent(m_ClosingEvent, this, OnClosingEvent);
    }

    private void Close()
    {
        GameFlow.StopListening(this);
        MenuManager.CloseMenu(this);
    }

    public void OnClosingEvent(Object context)
    {
        Close();
    }
}
