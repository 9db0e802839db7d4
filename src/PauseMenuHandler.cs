/*
 * In-game pause menu. Opening pauses both the game and the music, and closing undoes both. Restart
 * is shown only on the bonus level and LevelSelect only on the others. Options, LevelSelect and
 * Exit open child menus on a new layer and remember their button for when focus returns; Restart
 * goes through the loading screen.
 */
using UnityEngine;
using Discord;

public class PauseMenuHandler : MenuHandler
{
    public GameObject m_OptionsMenuPrefab;
    public GameObject m_LevelSelectPrefab;
    public GameObject m_ExitPromptPrefab;

    public GameObject m_RestartOption;
    public GameObject m_LevelSelectOption;
    public GameObject m_OptionsMenuOption;
    public GameObject m_ExitOption;

    /// <summary>
    /// Real time is used because game time is stopped while paused.
    /// </summary>
    private float m_OpenTime;
    /// <summary>
    /// Static and set before the fade, so the delayed OpenOptions and OpenPrompt open for the
    /// player who clicked.
    /// </summary>
    private static int s_TargetPlayerID;

    private GameObject m_ReturnButton;

    override public bool ContainsSelectables()
    {
        return true;
    }

    public override void OnMenuOpen()
    {
        int levelID = BubblesGame.GetPlayerDataInt("LevelID");
        m_RestartOption.SetActive(levelID == BubblesGame.BubblesInstance.m_BonusLevelNumber);
        m_LevelSelectOption.SetActive(levelID != BubblesGame.BubblesInstance.m_BonusLevelNumber);

        PauseManager.PauseGame(this);
        m_OpenTime = Time.realtimeSinceStartup;

        MusicSync.Instance.PauseAll(true);
    }

    public override void OnMenuGainFocus()
    {
		if(m_ReturnButton != null)
		{
			SelectOption(m_ReturnButton);
			m_ReturnButton = null;
		}
    }

	public override void OnMenuClose()
	{
		PauseManager.UnPause(this);
		MusicSync.Instance.PauseAll(false);
	}

    public override void OnMenuClick(string name)
    {
        if (name.Equals("Continue"))
        {
            MenuManager.Instance.SignalCancelEvent();
        }
        else if (name.Equals("Options"))
        {
            s_TargetPlayerID = PlayerID;
            FadeThenHandle(OpenOptions);
        }
        else if (name.Equals("Restart"))
        {
            GotoLoadingScreenCloseThenHandle(RestartPlaySection);
        }
        else if (name.Equals("LevelSelect"))
        {
            s_TargetPlayerID = PlayerID;
            FadeThenHandle(OpenLevelSelect);
        }
        else if (name.Equals("Exit"))
        {
            s_TargetPlayerID = PlayerID;
            OpenPrompt();
        }
    }

    public void OpenLevelSelect()
    {
		// Level select always opens for player 0 and is told to always load a level.
		MenuHandler handler = MenuManager.OpenPlayerMenu(m_LevelSelectPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
		LevelSelectMenuHandler levelSelect = handler.GetComponent<LevelSelectMenuHandler>();
		levelSelect.AlwaysLoadLevel();
		
		m_ReturnButton = m_LevelSelectOption;
    }

    /// <summary>
    /// Every menu is closed before the level restarts.
    /// </summary>
    public void RestartPlaySection()
    {
        MenuManager.CloseAllMenus();
        PlayStateMk2.Instance.RestartLevel();
    }

    public void OpenOptions()
    {
        MenuManager.OpenPlayerMenu(m_OptionsMenuPrefab, PlayerSessionManager.GetPlayer(s_TargetPlayerID), MenuOpenBehavior.addToNewLayer);
        m_ReturnButton = m_OptionsMenuOption;
    }

    public void OpenPrompt()
    {
        MenuManager.OpenPlayerMenu(m_ExitPromptPrefab, PlayerSessionManager.GetPlayer(s_TargetPlayerID), MenuOpenBehavior.addToNewLayer);
        m_ReturnButton = m_ExitOption;
    }

    public override bool OnMenuCancel()
    { 
        // A cancel within 0.25 s of opening returns false and leaves the menu open.
        if(Time.realtimeSinceStartup - m_OpenTime > 0.25f)
        {
            // OnMenuClose unpauses the game and resumes the music paused in OnMenuOpen.
            MenuManager.CloseMenu(this);
            return true;
        }
        return false;
    }
}
