/*
 * Level select menu that, when it opens, shows buttons for levels up to the highest reached plus
 * the current one, marks the highest with a ring and selects the current level with its
 * background. Update keeps the background matched to the selected level button, or shows the back
 * image while Back is selected. Clicking a level fades out, starts that level through PlayStateMk2
 * and closes all menus; PlaySpecificLevel is used only after AlwaysLoadLevel has been called.
 * Closing the menu unpauses the game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Discord;

public class LevelSelectMenuHandler : MenuHandler 
{
    public GameObject[] m_LevelButtons;
    public GameObject[] m_LevelRings;
    public GameObject[] m_Backgrounds;
    public GameObject m_BackButton;
    public GameObject m_BackImage;

    bool m_AlwaysLoadLevel = false;

    public LevelSelectMenuHandler()
	{
	}

    public void AlwaysLoadLevel()
    {
        m_AlwaysLoadLevel = true;
    }

    void SetBackground(int id)
    {
        m_BackImage.SetActive(false);
        // Always touches exactly four backgrounds, so m_Backgrounds needs at least four entries.
        for (int i = 0; i < 4; ++i)
        {
            m_Backgrounds[i].SetActive(i == id);
        }
    }

    public override bool ContainsSelectables()
    {
        return true;
    }

    public override void OnMenuOpen ()
    {
        int maxLvlId = BubblesGame.GetPlayerDataInt("MaxLevelID");
        int curLvlId = BubblesGame.GetPlayerDataInt("LevelID");
        // A stored id of 4 is folded back: a max of 4 becomes 3, so all four level buttons show
        // with the ring on the last, and a current id of 4 becomes 0, so the first level is
        // selected.
        if (maxLvlId == 4)
        {
            maxLvlId = 3;
        }
        if (curLvlId == 4)
        {
            curLvlId = 0;
        }

        int numLevels = m_LevelButtons.Length;
        for (int i = 0; i < numLevels; ++i)
        {
            // With a max of 1 and a current id of 0, buttons 0 and 1 show and the rest are hidden.
            m_LevelButtons[i].SetActive(i <= maxLvlId || i == curLvlId);

            if (i == maxLvlId)
            {
                m_LevelRings[i].SetActive(true);
            }
            else
            {
                m_LevelRings[i].SetActive(false);
            }
        }

        SelectOption(m_LevelButtons[curLvlId]);

        SetBackground(curLvlId);
    }

    void Update()
    {
        // Skipped until BootLoader reports booted; the loop reads four level buttons, so
        // m_LevelButtons needs at least four entries.
        if (BootLoader.Booted)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (EventSystem.current.currentSelectedGameObject == m_LevelButtons[i])
                {
                    SetBackground(i);
                }
            }

            if (EventSystem.current.currentSelectedGameObject == m_BackButton)
            {
                for (int i = 0; i < 4; ++i)
                {
                    m_Backgrounds[i].SetActive(false);
                }
                m_BackImage.SetActive(true);
            }
        }
    }

    /// <summary>
    /// OnMenuOpen here does not pause, but closing always unpauses.
    /// </summary>
    public override void OnMenuClose()
    {
        PauseManager.UnPause(this);
    }

    private void GotoBonus()
    {
		// The bonus level always goes through PlaySpecificLevelOrCurrentLevel, whatever
		// m_AlwaysLoadLevel holds.
		PlayStateMk2.Instance.PlaySpecificLevelOrCurrentLevel(BubblesGame.BubblesInstance.m_BonusLevelNumber);
        MenuManager.CloseAllMenus();
    }

    private void GotoLevel(int id)
    {
        // The flag is set only by AlwaysLoadLevel and is never cleared in this class.
        if (m_AlwaysLoadLevel)
        {
            PlayStateMk2.Instance.PlaySpecificLevel(id);
        }
        else
        {
            PlayStateMk2.Instance.PlaySpecificLevelOrCurrentLevel(id);
        }
        MenuManager.CloseAllMenus();
    }

    private void GotoNaivety()
    {
        GotoLevel(0);
    }

    private void GotoExcitement()
    {
        GotoLevel(1);
    }

    private void GotoDesire()
    {
        GotoLevel(2);
    }

    private void GotoJoy()
    {
        GotoLevel(3);
    }

    public override void OnMenuClick(string name)
    {
        if (name.Equals("Back"))
        {
            MenuManager.Instance.SignalCancelEvent();
        }
        else if (name.Equals("Bonus"))
        {
            FadeCloseMenuThenHandle(new VoidDelegate(GotoBonus));
        }
        else if (name.Equals("Naivety"))
        {
            FadeCloseMenuThenHandle(new VoidDelegate(GotoNaivety));
        }
        else if (name.Equals("Excitement"))
        {
            FadeCloseMenuThenHandle(new VoidDelegate(GotoExcitement));
        }
        else if (name.Equals("Desire"))
        {
            FadeCloseMenuThenHandle(new VoidDelegate(GotoDesire));
        }
        else if (name.Equals("Joy"))
        {
            FadeCloseMenuThenHandle(new VoidDelegate(GotoJoy));
        }
    }

    public void ReturnToPreviousMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    public override bool OnMenuCancel()
    {
        FadeCloseMenuThenHandle(new VoidDelegate(ReturnToPreviousMenu));
        return true;
    }
}
