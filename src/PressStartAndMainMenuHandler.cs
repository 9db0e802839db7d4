/*
 * Drives the title screen, which shows either a press-start prompt or the main menu. On open, a
 * quick boot or a successful load of player data goes straight to the main menu. Otherwise the
 * prompt shows while a coroutine waits for a player to join, covers the screen and closes this
 * menu. ActivateMenuOptions picks the visible entries from saved progress, and OnMenuClick sends
 * each entry to gameplay, a submenu, an overlay or quitting.
 */
using UnityEngine;
using Discord;
using System.Collections;

public class PressStartAndMainMenuHandler : MenuHandler
{
    private GameEvent m_MenuOpened = new GameEvent();
    private GameEvent m_MenuClosed = new GameEvent();

    public GameObject m_OptionsMenuPrefab;
    public GameObject m_LevelSelectPrefab;
    public GameObject m_CreditsMenuPrefab;

    public GameObject m_PressStartTextRoot;
    public GameObject m_PlayOption;
    public GameObject m_BonusLevelOption;
    public GameObject m_BonusLabel;
    public GameObject m_BonusScore;
    public GameObject m_LevelSelectOption;

    public GameObject m_OptionsButton;
    public GameObject m_CreditsButton;

    public GameObject m_MainMenuRoot;
    private GameObject m_ReturnButton;

    public InputMap m_InputMap;
    private InputButton m_AButton;


    override public bool ContainsSelectables()
    {
        return true;
    }

    public override void OnMenuOpen()
    {
        // Cached here because HandlePressStart polls it to wait for release.
        m_AButton = m_InputMap.GetInput<InputButton>("AButton");

        if(LaunchController.QuickBoot)
        {
            BubblesGame.PokeMouseKeyMode();
            ActivateMenuOptions();
        }
        else if (BubblesGame.LoadPlayerData())
        {
            BubblesGame.PokeMouseKeyMode();
            ActivateMenuOptions();
        }
        else
        {
            m_MainMenuRoot.SetActive(false);
            m_PressStartTextRoot.SetActive(true);
            StartCoroutine(HandlePressStart());
        }

        m_MenuOpened.Signal();

        UPlay.Instance.AllowMessages = true;
    }

    public override void OnMenuClose()
    {
        m_MenuClosed.Signal();
    }

    public override void OnMenuGainFocus()
    {
		if(m_ReturnButton != null)
		{
			SelectOption(m_ReturnButton);
			m_ReturnButton = null;
		}
    }

    private void ActivateMenuOptions()
    {
        m_MainMenuRoot.SetActive(true);
        m_PressStartTextRoot.SetActive(false);

        InputSystem.AllowMouseMotionAndCursor = true;
        
        bool finishedGame = BubblesGame.GetPlayerDataBool("FinishedGame");
        bool finishedAnyLevel = BubblesGame.GetPlayerDataBool("FinishedAnyLevel");
        int maxLevelID = BubblesGame.GetPlayerDataInt("MaxLevelID");
        int currLevelID = BubblesGame.GetPlayerDataInt("LevelID");
        // The current level counts as reached even when MaxLevelID is lower, e.g. max 3 and
        // current 5 give 5.
        maxLevelID = Mathf.Max(maxLevelID, currLevelID);

        // Any level past 0 counts as progress, even if the flag was never saved.
        if(currLevelID > 0)
        {
            finishedAnyLevel = true;
        }

        m_BonusLevelOption.SetActive(finishedGame || currLevelID == BubblesGame.BubblesInstance.m_BonusLevelNumber);
        // A nonzero high score counts as having played the bonus level; the label and score
        // objects are optional.
        bool playedBonus = BubblesGame.GetPlayerDataInt("HighScore") != 0;
        if (m_BonusLabel != null && m_BonusScore != null)
        {
            m_BonusLabel.SetActive(playedBonus);
            m_BonusScore.SetActive(playedBonus);
        }

        // && binds tighter than ||: the option shows when (progress and max > 0) or on the bonus
        // level, e.g. progress with max 0 off the bonus level hides it.
        m_LevelSelectOption.SetActive(finishedAnyLevel && maxLevelID > 0 || currLevelID == BubblesGame.BubblesInstance.m_BonusLevelNumber);

        // On the bonus level Play is hidden and Bonus is preselected instead.
        if(currLevelID == BubblesGame.BubblesInstance.m_BonusLevelNumber)
        {
            m_PlayOption.SetActive(false);
            SelectOption(m_BonusLevelOption);
        }
        else
        {
            m_PlayOption.SetActive(true);
            SelectOption(m_PlayOption);
        }
    }

    /// <summary>
    /// Turns on new-device detection, waits each frame until any player joins, then covers the
    /// screen and hides the prompt. It waits until A is no longer held before releasing the overlay
    /// and closing.
    /// </summary>
    private IEnumerator HandlePressStart()
    {
        InputSystem.Instance.m_CheckForNewDevice = true;

        while (PlayerSessionManager.AnyPlayers == false)
        {
            yield return null;
        }

        ScreenOverlayManager.RequestOverlay(this);
        yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();

        m_PressStartTextRoot.SetActive(false);

        while (m_AButton.IsHeld)
        {
            yield return null;
        }

        ScreenOverlayManager.ReleaseOverlay(this);

        MenuManager.CloseMenu(this);
    }

    public void CloseApplication()
    {
        BootLoaderMonoBehaviour.QuitApplication();
    }

    public void OpenOptions()
    {
        MenuManager.OpenPlayerMenu(m_OptionsMenuPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
    }

    public void OpenCredits()
    {
        MenuManager.OpenPlayerMenu(m_CreditsMenuPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
    }

    public override void OnMenuClick(string name)
    {
        if (name.Equals("Play"))
        {
            // Leaving for gameplay turns the mouse cursor off again.
            PlayStateMk2.Instance.ContinueGameSelectedFromMainMenu();
            MenuManager.CloseMenu(this);
            InputSystem.AllowMouseMotionAndCursor = false;
        }
        else if (name.Equals("LevelSelect"))
        {
            // Opens without a fade; the return button is set first, unlike OpenExtras in the
            // options menus.
            m_ReturnButton = m_LevelSelectOption;
            MenuManager.OpenPlayerMenu(m_LevelSelectPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
        }
        else if (name.Equals("Options"))
        {
            m_ReturnButton = m_OptionsButton;
            FadeThenHandle(OpenOptions);
        }
        else if (name.Equals("UPlay"))
        {
            UPlay.ShowUplayOverlay();
        }
        else if (name.Equals("Credits"))
        {
            m_ReturnButton = m_CreditsButton;
            FadeThenHandle(OpenCredits);
        }
        else if (name.Equals("Bonus"))
        {
            PlayStateMk2.Instance.PlaySpecificLevelOrCurrentLevel(BubblesGame.BubblesInstance.m_BonusLevelNumber);
            MenuManager.CloseMenu(this);
        }
        else if (name.Equals("Exit"))
        {
            // The menu fades and closes before the application quits.
            FadeCloseMenuThenHandle(CloseApplication);
        }
    }
}
