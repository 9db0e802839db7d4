/*
 * Presents and applies the video and look settings: fullscreen, look inversion, vsync, quality
 * level and resolution. Opening the menu or getting focus back calls LoadMenu, which copies the
 * live engine and player-pref values into the widgets and records them as the "original" state.
 * Update compares the widgets with that state every frame and shows the Apply button only while
 * something differs. Applying writes every setting, refreshes the recorded state and hides the
 * button again. The quality switch lists levels in reverse, so index and level are converted with
 * count - 1 - x everywhere.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord.Extern;
using Discord;

public class OptionsMenuHandler : MenuHandler
{
    private GameEvent m_ButtonPressed = new GameEvent();
    private GameEvent m_MenuCanceled = new GameEvent();

    /// <summary>
    /// Sorts by width, then by height, both ascending; refresh rate is ignored, so two modes of the
    /// same size compare equal.
    /// </summary>
    class SortResolution : IComparer<Resolution>
    {
        public int Compare(Resolution a, Resolution b)
        {
            if (a.width > b.width)
            {
                return 1;
            }
            else if (a.width < b.width)
            {
                return -1;
            }
            else if (a.height > b.height)
            {
                return 1;
            }
            else if (a.height < b.height)
            {
                return -1;
            }
            return 0;
        }
    }
    
    public GameObject m_PauseMenuPrefab;
    public GameObject m_ExtrasMenuPrefab;

    public UnityEngine.UI.Toggle m_Fullscreen;
    public UnityEngine.UI.Toggle m_InvertLook;
    public UnityEngine.UI.Toggle m_VSync;

    public SwitchSelector m_QualitySwitch;
    public SwitchSelector m_ResolutionSwitch;

    public GameObject m_ApplyButton;
    public GameObject m_BackButton;

    public GameObject m_ControllerImage;
    public GameObject m_KeyboardRightImage;
    public GameObject m_KeyboardLeftImage;
    public GameObject m_KeyboardFrenchImage;

    public GameObject m_ExtrasButton;

    private bool m_IsMainMenu;
    public bool IsMainMenu
    {
        get { return m_IsMainMenu; }
        set
        {
            m_IsMainMenu = value;
            m_ExtrasButton.SetActive(IsMainMenu);
        }
    }

    private bool m_OriginalInvert;
    private bool m_OriginalFullScreen;

    private bool m_OriginalVSync = true;
    /// <summary>
    /// Sorted list of distinct sizes backing m_ResolutionSwitch; m_CurrentResolutionSlot indexes
    /// into it.
    /// </summary>
    private List<Resolution> m_Resolutions;
    private int m_QualityLevel;
    private int m_CurrentResolutionSlot;
    private GameObject m_ReturnButton;
    /// <summary>
    /// Static and set from PlayerID on every click, so ApplySettings saves the invert pref for the
    /// player who clicked.
    /// </summary>
    private static int s_TargetPlayerID;

    private void BuildResolutionsList()
    {
        // The current window size, not the monitor mode, decides which slot is preselected.
        RebuildResolutionsList(Screen.width, Screen.height, Screen.currentResolution.refreshRate);
    }


    /// <summary>
    /// Keeps only the first mode of each width x height pair from the sorted Screen.resolutions, so
    /// refresh-rate variants collapse into one option; currRefresh and permissiveMode are not read
    /// here.
    /// </summary>
    private void RebuildResolutionsList(int currWidth, int currHeight, int currRefresh, bool permissiveMode = false)
    {
        m_Resolutions = new List<Resolution>();
        List<Resolution> sortedRes = new List<Resolution>();
        sortedRes.AddRange(Screen.resolutions);
        sortedRes.Sort(new SortResolution());

    HashSet<int> seenSizes = new HashSet<int>();

        int count = sortedRes.Count;
        for (int i = 0; i < count; ++i)
        {
            // Packs the size into one int key, e.g. 1920x1080 gives 1920 * 65536 + 1080 =
            // 125830200; keys stay distinct while heights are below 65536.
            int resKey = (sortedRes[i].width << 16) + sortedRes[i].height;

            if (!seenSizes.Contains(resKey))
            {

                if (sortedRes[i].width == currWidth)
                {
                    if (sortedRes[i].height == currHeight)
                    {
                        // Count before the Add is the index this entry is about to take; with no
                        // size match the slot keeps its previous value.
                        m_CurrentResolutionSlot = m_Resolutions.Count;
                    }
                }
                m_Resolutions.Add(sortedRes[i]);
                seenSizes.Add(resKey);
            }
        }

        // Clamps a slot left over from an earlier, longer list, e.g. slot 7 with 5 sizes becomes
        // 4; an empty list resets it to 0.
        if (m_Resolutions.Count > 0)
        {
            m_CurrentResolutionSlot = Mathf.Min(m_Resolutions.Count - 1, m_CurrentResolutionSlot);
        }
        else
        {
            m_CurrentResolutionSlot = 0;
        }
    }

    /// <summary>
    /// Does nothing when no switch is assigned; with no resolutions a single placeholder label,
    /// chosen by the fullscreen toggle, keeps the switch from being empty.
    /// </summary>
    private void SetupResolutionSwitch()
    {
        if (m_ResolutionSwitch != null)
        {
            int count = m_Resolutions.Count;

            string[] options = null;

            if (count > 0)
            {
                options = new string[count];
                for (int i = 0; i < count; ++i)
                {
                    options[i] = m_Resolutions[i].width + " x " + m_Resolutions[i].height;
                }
            }
            else
            {
                options = new string[1];
                options[0] = (m_Fullscreen.isOn ? "Fullscreen mode?" : "Windowed mode?");
            }

            m_ResolutionSwitch.Options = options;
            m_ResolutionSwitch.CurrentlySelectedIndex = m_CurrentResolutionSlot;
        }
    }

    private void SetupQualitySwitch()
    {
        int count = QualitySettings.names.Length;
        string[] options = new string[count];

        for (int i = 0; i < count; ++i)
        {
            // Reversed order: with 6 levels, index 0 shows names[5]; current level 2 is selected
            // at 6 - 1 - 2 = 3. Each name is looked up through Localisation with a "#" prefix.
            options[i] = Localisation.GetString("#" + QualitySettings.names[count - 1 - i]);
        }

        m_QualitySwitch.Options = options;
        m_QualitySwitch.CurrentlySelectedIndex = count - 1 - m_QualityLevel;
    }

    override public bool ContainsSelectables()
    {
        return true;
    }

    /// <summary>
    /// Pauses, loads settings, then, only if a player has claimed the menu, shows exactly one of
    /// the four control images: controller for a pad user, the left-handed keyboard, or a keyboard
    /// image picked from the active layout name.
    /// </summary>
    public override void OnMenuOpen()
    {
        PauseManager.PauseGame(this);

        LoadMenu();

        if (IsClaimed)
        {
            if (InputSystem.IsPlayerUsingPad(PlayerID))
            {
                m_ControllerImage.SetActive(true);
                m_KeyboardRightImage.SetActive(false);
                m_KeyboardLeftImage.SetActive(false);
                m_KeyboardFrenchImage.SetActive(false);
            }
            else if (InputSystem.IsLeftHanded())
            {
                m_ControllerImage.SetActive(false);
                m_KeyboardRightImage.SetActive(false);
                m_KeyboardLeftImage.SetActive(true);
                m_KeyboardFrenchImage.SetActive(false);
            }
            else
            {
                // The layout name is matched against two fixed identifiers; a match shows the
                // French keyboard image, anything else the right-handed one.
                string layout = User32.GetKeyboardLayoutName();
                bool isFrench = layout.Equals("0000040C") || layout.Equals("0000080C");

                if (isFrench)
                {
                    m_ControllerImage.SetActive(false);
                    m_KeyboardRightImage.SetActive(false);
                    m_KeyboardLeftImage.SetActive(false);
                    m_KeyboardFrenchImage.SetActive(true);
                }
                else
                {
                    m_ControllerImage.SetActive(false);
                    m_KeyboardRightImage.SetActive(true);
                    m_KeyboardLeftImage.SetActive(false);
                    m_KeyboardFrenchImage.SetActive(false);
                }
            }
        }
    }

	/// <summary>
	/// LoadMenu overwrites the widgets from the live engine state, so edits not applied before a
	/// child menu opened are discarded here.
	/// </summary>
	public override void OnMenuGainFocus()
	{
		if(m_ReturnButton != null)
		{
			SelectOption(m_ReturnButton);
			m_ReturnButton = null;
		}

        LoadMenu();
	}

    /// <summary>
    /// Order matters: the snapshots are taken after the widgets are set, so Update starts with
    /// Apply hidden; m_QualityLevel must be read before SetupQualitySwitch, and
    /// BuildResolutionsList must run before SetupResolutionSwitch, which reads the list and slot.
    /// </summary>
    private void LoadMenu()
    {
        m_Fullscreen.isOn = Screen.fullScreen;
        m_InvertLook.isOn = Player.Prefs.GetBool("invertCameraY");
        m_VSync.isOn = QualitySettings.vSyncCount > 0 ? true : false;
        m_QualityLevel = QualitySettings.GetQualityLevel();

        m_OriginalVSync = m_VSync.isOn;
        m_OriginalInvert = m_InvertLook.isOn;
        m_OriginalFullScreen = m_Fullscreen.isOn;

        m_ApplyButton.SetActive(false);
        
        m_ExtrasButton.SetActive(IsMainMenu);

        SetupQualitySwitch();
        BuildResolutionsList();
        SetupResolutionSwitch();
    }

    /// <summary>
    /// Unapplied changes are dropped; ReturnToPauseMenu unpauses and closes after the fade.
    /// </summary>
    public override bool OnMenuCancel()
    {
        m_MenuCanceled.Signal();
        FadeCloseMenuThenHandle(ReturnToPauseMenu);
        return true;
    }

    public override void OnMenuClick(string name)
    {
        s_TargetPlayerID = PlayerID;

        if (name.Equals("Apply"))
        {
            m_ButtonPressed.Signal();
            ApplyThenSelectBack();
        }
        else if (name.Equals("Extras"))
        {
            m_ReturnButton = m_ExtrasButton;
            FadeThenHandle(OpenExtras);
        }
        else if (name.Equals("Back"))
        {
            // Back goes through the shared cancel event instead of closing this menu directly.
            MenuManager.Instance.SignalCancelEvent();
        }
    }

    public void OpenExtras()
    {
        MenuManager.OpenPlayerMenu(m_ExtrasMenuPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
        m_ReturnButton = m_ExtrasButton;
    }

    public void ReturnToPauseMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }
    
	/// <summary>
	/// Resolution compares the switch with the last applied slot, and quality with the live engine
	/// level. m_QualityLevel is overwritten from the switch every frame.
	/// </summary>
	public void Update()
	{
		bool dirty = false;
		dirty |= (m_CurrentResolutionSlot != m_ResolutionSwitch.CurrentlySelectedIndex);
		
		int count = QualitySettings.names.Length;
        m_QualityLevel = count - 1 - m_QualitySwitch.CurrentlySelectedIndex;
        
		dirty |= (m_QualityLevel != QualitySettings.GetQualityLevel());
		dirty |= (m_OriginalVSync != m_VSync.isOn);
		dirty |= (m_OriginalInvert != m_InvertLook.isOn);
		dirty |= (m_OriginalFullScreen != m_Fullscreen.isOn);
		
		m_ApplyButton.SetActive(dirty);
	}

    /// <summary>
    /// Selection moves to Back because the Apply button is about to be hidden.
    /// </summary>
    public void ApplyThenSelectBack()
    {
        ApplySettings();
        SelectOption(m_BackButton);
        m_ApplyButton.SetActive(false);
    }

    /// <summary>
    /// Same as applying, but closes at once without a fade.
    /// </summary>
    public void ApplyThenReturnToPauseMenu()
    {
        ApplySettings();
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    /// <summary>
    /// A valid slot sets size and fullscreen together through DiscordUtils; otherwise, as with the
    /// placeholder option, only the fullscreen flag changes. Quality is set only when it differs,
    /// with expensive changes applied. Afterwards the snapshots match the widgets, so Update keeps
    /// Apply hidden.
    /// </summary>
    private void ApplySettings()
    {
        if (m_ResolutionSwitch != null)
        {

            m_CurrentResolutionSlot = m_ResolutionSwitch.CurrentlySelectedIndex;
            if (m_CurrentResolutionSlot >= 0 && m_CurrentResolutionSlot < m_Resolutions.Count)
            {
                DiscordUtils.SetFullScreenFixedRes(m_Resolutions[m_CurrentResolutionSlot].width, m_Resolutions[m_CurrentResolutionSlot].height, m_Fullscreen.isOn);
            }
            else
            {
                Screen.fullScreen = m_Fullscreen.isOn;
            }
        }
        PlayerSessionManager.GetPlayer(s_TargetPlayerID).Prefs.Set("invertCameraY", m_InvertLook.isOn);
        QualitySettings.vSyncCount = m_VSync.isOn ? 1 : 0;
        
		int count = QualitySettings.names.Length;
        m_QualityLevel = count - 1 - m_QualitySwitch.CurrentlySelectedIndex;
		
        if (m_QualityLevel != QualitySettings.GetQualityLevel())
        {
            QualitySettings.SetQualityLevel(m_QualityLevel, true);
        }
		
		
		m_OriginalVSync = m_VSync.isOn;
		m_OriginalInvert = m_InvertLook.isOn;
		m_OriginalFullScreen = m_Fullscreen.isOn;
		
		m_ApplyButton.SetActive(false);
    }
}
