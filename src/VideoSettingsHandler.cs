/*
 * Runs a video and music settings menu in which changes wait for Apply. LoadMenu reads the live
 * fullscreen, vsync, quality and resolution and the stored volume, then fills the switches. Update
 * compares the controls against those values every frame to enable Apply, and sends the chosen
 * volume to the sound engine right away. ApplySettings writes the screen, quality, vsync and
 * volume settings, stores them in player prefs and saves. Cancel and Back put the volume switch
 * back to the stored level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Discord;

public class VideoSettingsHandler : MenuHandler {
    public Toggle m_Fullscreen;
    public Toggle m_VSync;

    public SwitchSelector m_QualitySwitch;
    public SwitchSelector m_ResolutionSwitch;
    public SwitchSelector m_VolumeSwitch;

    public GameObject m_ApplyButton;
    public GameObject m_BackButton;

    private bool m_applyEnabled = false;
    /// <summary>
    /// The vsync and fullscreen values last loaded or applied. Update compares the toggles against
    /// them.
    /// </summary>
    private bool m_OriginalVSync = true;
    private bool m_OriginalFullScreen;

    private int m_QualityLevel;
    private int m_CurrentResolutionSlot;
    private List<Resolution> m_Resolutions = new List<Resolution>();
    private GameEvent m_ButtonPressed = new GameEvent();
    private GameEvent m_MenuCanceled = new GameEvent();
    private Resolution m_OriginalResolution = new Resolution();

    //Audio
    private int m_VolumeLevel;
    /// <summary>
    /// Volume is stored as 0–1 and shown as a switch index from 0 to 10, so 0.7 maps to 7.
    /// </summary>
    private const int m_VolumeSteps = 10;

    public override bool ContainsSelectables()
    {
        return true;
    }

    private void BuildResolutionsList()
    {
        Resolution current = new Resolution();
        current.height = Screen.height;
        current.width = Screen.width;
        RebuildResolutionsList(current);
    }

    /// <summary>
    /// These static lists last for the whole run and grow. Once a stored resolution fails to match
    /// the screen, it stays out of the list and the screen's size stays in.
    /// </summary>
    private static List<Resolution> m_HiddenResolutions = new List<Resolution>();
    private static List<Resolution> m_UnsupportedResolutions = new List<Resolution>();

    private void RebuildResolutionsList(Resolution current)
    {
        // Only width and height of current are set by BuildResolutionsList.
        m_Resolutions = new List<Resolution>(Screen.resolutions);

        m_OriginalResolution.width = BubblesGame.GetPlayerPrefsInt("screenResX");
        m_OriginalResolution.height = BubblesGame.GetPlayerPrefsInt("screenResY");
        m_OriginalResolution.refreshRate = current.refreshRate;

        // For example, with prefs at 2560x1440 and a 1920x1080 screen, 2560x1440 is marked
        // unsupported, 1920x1080 is kept as hidden, and the prefs are rewritten to 1920x1080.
        if(!ResUtils.ResEquals(m_OriginalResolution, current))
        {
            m_UnsupportedResolutions.Add(m_OriginalResolution);
            m_HiddenResolutions.Add(current);

            // reset the player's resolution to the current res
            m_OriginalResolution = current;
            BubblesGame.SetPlayerPrefsValue("screenResX", m_OriginalResolution.width);
            BubblesGame.SetPlayerPrefsValue("screenResY", m_OriginalResolution.height);
        }

        m_Resolutions.AddRange(m_HiddenResolutions);
        // Duplicates are judged by width and height only, so the same size at different refresh
        // rates becomes one option.
        m_Resolutions = m_Resolutions.Distinct(new ResUtils()).ToList();

        for (int a = 0, length = m_UnsupportedResolutions.Count; a < length; ++a)
        {
            Resolution badRes = m_UnsupportedResolutions[a];
            // After Distinct, at most one entry can match, so removing the first match clears it.
            int index = m_Resolutions.FindIndex(delegate(Resolution res) { return ResUtils.ResEquals(res, badRes); });
            if (index != -1)
            {
                m_Resolutions.RemoveAt(index);
            }
        }

        // The list is sorted by width, then height. For example, 1280x720 comes before 1280x1024,
        // which comes before 1920x1080.
        m_Resolutions.Sort(ResUtils.ResCompare);

        // Falls back to slot 0 when the current size isn't listed.
        m_CurrentResolutionSlot = Mathf.Max(m_Resolutions.FindIndex(delegate(Resolution res) { return ResUtils.ResEquals(res, current); }), 0);
    }

    private void SetupResolutionSwitch()
    {
        if (m_ResolutionSwitch != null)
        {
            int numResolutions = m_Resolutions.Count;
            string[] options = null;

            if (numResolutions > 0)
            {
                options = new string[numResolutions];

                for (int i = 0; i < numResolutions; ++i)
                {
                    options[i] = m_Resolutions[i].width + " x " + m_Resolutions[i].height;
                }
            }
            else
            {
                // With no resolutions, the switch gets one placeholder option based on the
                // fullscreen toggle, and slot 0 selects it.
                options = new string[1];
                options[0] = m_Fullscreen.isOn ? "Fullscreen mode?" : "Windowed mode?";
            }

            m_ResolutionSwitch.Options = options;
            m_ResolutionSwitch.CurrentlySelectedIndex = m_CurrentResolutionSlot;
        }
    }

    private void SetupQualitySwitch()
    {
        int numQualityLevels = QualitySettings.names.Length;
        string[] options = new string[numQualityLevels];

        for (int i = 0; i < numQualityLevels; ++i)
        {
            // The options are listed in reverse. With 6 quality levels, switch index 0 shows level
            // 5, and level 2 sits at index 6 - 1 - 2 = 3.
            options[i] = Localisation.GetString('#' + QualitySettings.names[numQualityLevels - 1 - i]);
        }

        m_QualitySwitch.Options = options;
        m_QualitySwitch.CurrentlySelectedIndex = numQualityLevels - 1 - m_QualityLevel;
    }

    private class ResUtils : EqualityComparer<Resolution>, IComparer<Resolution>
    {
        public override bool Equals(Resolution a, Resolution b)
        {
            return ResEquals(a, b);
        }

        public static bool ResEquals(Resolution a, Resolution b)
        {
            return a.width == b.width && a.height == b.height;
        }

        /// <summary>
        /// Equal resolutions share width and height, so they get the same hash, as Distinct needs.
        /// </summary>
        public override int GetHashCode(Resolution obj)
        {
            return (obj.width << (16 + obj.height));
        }

        public int Compare(Resolution a, Resolution b)
        {
            return ResCompare(a, b);
        }

        public static int ResCompare(Resolution a, Resolution b)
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

    void SetupVolumeSwitch()
    {
        // Eleven options cover 0 through m_VolumeSteps.
        int numVolumeLevels = 11;
        string[] options = new string[numVolumeLevels];

        for (int i = 0; i < numVolumeLevels; ++i)
        {
            options[i] = i.ToString();
        }

        m_VolumeSwitch.Options = options;
        m_VolumeSwitch.CurrentlySelectedIndex = m_VolumeLevel;
    }

    public override void OnMenuOpen()
    {
    	PauseManager.PauseGame(this);
        LoadMenu();
    }

    public override void OnMenuGainFocus()
    {
    	// Reloading on focus drops any change that wasn't applied and rebuilds every switch from
    	// the live settings.
    	LoadMenu();
    }

    private void LoadMenu()
    {
        m_Fullscreen.isOn = Screen.fullScreen;
        m_VSync.isOn = (QualitySettings.vSyncCount > 0) ? true : false;
        m_QualityLevel = QualitySettings.GetQualityLevel();

        // For example, a stored value of 0.68 rounds to level 7.
        m_VolumeLevel = Mathf.RoundToInt(BubblesGame.GetPlayerPrefsFloat("musicVolume") * m_VolumeSteps);

        m_OriginalVSync = m_VSync.isOn;
        m_OriginalFullScreen = m_Fullscreen.isOn;

        ToggleApply(false);

        SetupQualitySwitch();

        BuildResolutionsList();
        SetupResolutionSwitch();

        SetupVolumeSwitch();
    }

    public override bool OnMenuCancel()
    {
        m_MenuCanceled.Signal();
        // The stored level goes back onto the switch, so a later Update sends that level to the
        // sound engine instead of the previewed one.
        ResetVolume();
        FadeCloseMenuThenHandle(ReturnToPreviousMenu);
        return true;
    }

    public override void OnMenuClick(string name)
    {
        if(name.Equals("Apply"))
        {
            m_ButtonPressed.Signal();
            ApplyThenSelectBack();
        }
        else if(name.Equals("Back"))
        {
            m_ButtonPressed.Signal();
            ResetVolume();
            Singleton<MenuManager>.Instance.SignalCancelEvent();
        }
    }

    public void ReturnToPreviousMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    public void Update()
    {
        bool originalChanged = false;
        // A pending resolution is measured against the last loaded or applied slot, not against
        // the screen itself.
        originalChanged |= (m_CurrentResolutionSlot != m_ResolutionSwitch.CurrentlySelectedIndex);

        int numQualityLevels = QualitySettings.names.Length;
        // Quality is read back through the reversed index each frame, and ApplySettings repeats
        // the same mapping.
        m_QualityLevel = numQualityLevels - 1 - m_QualitySwitch.CurrentlySelectedIndex;

        originalChanged |= m_QualityLevel != QualitySettings.GetQualityLevel();
        originalChanged |= m_OriginalVSync != m_VSync.isOn;
        originalChanged |= m_OriginalFullScreen != m_Fullscreen.isOn;

        //AUDIO SWITCH
        int workingVolumeLevel = m_VolumeSwitch.CurrentlySelectedIndex;
        // For example, index 7 sends 0.7 every frame, so the player hears the volume before
        // applying it.
        float volRTPC = (workingVolumeLevel / (float)m_VolumeSteps);
        AkSoundEngine.SetRTPCValue("UserControlVolume", volRTPC);

        originalChanged |= (workingVolumeLevel != m_VolumeLevel);

        // The button is only touched when its state must change.
        if (m_applyEnabled != originalChanged)
        {
            ToggleApply(originalChanged);
        }
    }

    public void ApplyThenSelectBack()
    {
        ApplySettings();

        SelectOption(m_BackButton);
    }

    private void ApplySettings()
    {
        if (m_ResolutionSwitch != null)
        {
            m_CurrentResolutionSlot = m_ResolutionSwitch.CurrentlySelectedIndex;
            // Out of range happens when the list is empty. Then only the fullscreen toggle is
            // applied, at the current size.
            if (m_CurrentResolutionSlot >= 0 && m_CurrentResolutionSlot < m_Resolutions.Count)
            {
                DiscordUtils.SetFullScreenFixedRes(m_Resolutions[m_CurrentResolutionSlot].width, m_Resolutions[m_CurrentResolutionSlot].height, m_Fullscreen.isOn);
                m_OriginalResolution = m_Resolutions[m_CurrentResolutionSlot];
                BubblesGame.SetPlayerPrefsValue("screenResX", m_OriginalResolution.width);
                BubblesGame.SetPlayerPrefsValue("screenResY", m_OriginalResolution.height);
            }
            else
            {
                Screen.fullScreen = m_Fullscreen.isOn;
            }
        }

        m_OriginalFullScreen = m_Fullscreen.isOn;

        int numQualityLevels = QualitySettings.names.Length;
        m_QualityLevel = numQualityLevels - 1 - m_QualitySwitch.CurrentlySelectedIndex;

        // Quality is set only when it differs. Passing true also applies its costly changes, such
        // as anti-aliasing.
        if (m_QualityLevel != QualitySettings.GetQualityLevel())
        {
            QualitySettings.SetQualityLevel(m_QualityLevel, true);
        }

        //AUDIO

        m_VolumeLevel = m_VolumeSwitch.CurrentlySelectedIndex;
        BubblesGame.SetPlayerPrefsValue("musicVolume", m_VolumeLevel / (float)m_VolumeSteps);

        QualitySettings.vSyncCount = m_VSync.isOn ? 1 : 0;

        m_OriginalVSync = m_VSync.isOn;
        // Applied values are stored in player prefs, and SaveGame then saves them.
        BubblesGame.SetPlayerPrefsValue("vSync", m_OriginalVSync);
        BubblesGame.BubblesInstance.SaveGame();

        // Everything now matches the controls, so Apply is disabled until the next edit.
        ToggleApply(false);
    }

    private void ToggleApply(bool showApply)
    {
        m_applyEnabled = showApply;
        Button buttonComponent = m_ApplyButton.GetComponentInChildren<Button>();
        if (buttonComponent != null)
        {
            buttonComponent.interactable = showApply;
        }

        // Passing true finds the label even while it is inactive, so it can be shown again.
        Text textComponent = m_ApplyButton.GetComponentInChildren<Text>(true);
        if (textComponent != null)
        {
            textComponent.gameObject.SetActive(showApply);
        }
    }

    void ResetVolume()
    {
        // Only the switch is reset here. Update passes its value on to the sound engine.
        m_VolumeSwitch.CurrentlySelectedIndex = m_VolumeLevel;
    }
}
