/*
 * Opens this player's pause menu in three cases: the pause button is released, the application
 * loses focus, or a once-a-second poll finds it unfocused or an overlay active. Start wires the
 * input and starts the poll only after boot. SetPaused does nothing when the game is already
 * paused or pausing is not allowed.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class ControllerPause : Discord.PlayerSpecificMonoBehaviour
{
    InputMap m_Input;
    InputButton m_PauseGame;

    void Start()
    {
        if (BootLoader.Booted)
        {
            ConnectReference(ref m_Input);

            m_PauseGame = m_Input.GetInput<InputButton>("PauseGame");
            StartCoroutine(ApplicationFocusCheck());
        }
    }

    void SetPaused()
    {
        if (!PauseManager.IsGamePaused && PauseManager.CanPauseGame)
        {
            PlayerSession Session = Player;
            if (Session == null)
            {
                // Without an owning player, the menu opens for player 0.
                Session = PlayerSessionManager.GetPlayer(0);
            }

            MenuManager.OpenPlayerMenu(BubblesGame.BubblesInstance.m_PauseMenuPrefab, Session, MenuOpenBehavior.addToNewLayer);
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            SetPaused();
        }
    }

    IEnumerator ApplicationFocusCheck()
    {
        // Waits one frame before the polling loop starts.
        yield return null;

        while (true)
        {
            yield return YieldUtils.Seconds(1.0f);

            if (!Application.isFocused)
            {
                SetPaused();
            }
            else if (Singleton<UPlay>.Instance.OverlayActive)
            {
                SetPaused();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A release within 0.15 s of an unpause is ignored.
        if (m_PauseGame.WasJustReleased && PauseManager.TimeSinceUnpause > 0.15f)
        {
            SetPaused();
        }
    }
}
