/*
 * Camera options menu that shows invert-Y and the X/Y sensitivities from player prefs on a toggle
 * and two ten-step switches, and reloads them whenever the menu opens or regains focus. Every
 * frame, Update compares the shown values with the last loaded or applied ones and makes the Apply
 * button usable only while they differ. Apply writes the values back, saves the game and moves
 * selection to Back. Back and cancel fade out, unpause and close without applying, so unapplied
 * changes are not written.
 */
using UnityEngine;
using Discord;
using UnityEngine.UI;

public class CameraSettingsHandler : MenuHandler
{
    public Toggle m_InvertLook;

    public SwitchSelector m_XSwitch;
    public SwitchSelector m_YSwitch;

    private int m_XSensitivity;
    private int m_YSensitivity;

    public GameObject m_ApplyButton;
    public GameObject m_BackButton;

    private bool m_applyEnabled;
    private bool m_OriginalInvert;

    private const int m_SensitivitySteps = 10;

    /// <summary>
    /// Signalled when a button is clicked and when the menu is cancelled.
    /// </summary>
    private GameEvent m_ButtonPressed = new GameEvent();
    private GameEvent m_MenuCanceled = new GameEvent();

    public override bool ContainsSelectables()
    {
        return true;
    }

    public override void OnMenuOpen()
    {
        PauseManager.PauseGame(this);

        LoadMenu();
    }

    public override void OnMenuGainFocus()
    {
        LoadMenu();
    }

    private void SetupCameraSwitches()
    {
        int numSteps = CameraSettingsHandler.m_SensitivitySteps;

        string[] sensitivities = new string[numSteps];
        // Options read "1" to "10", so an option's index is its step minus one.
        for (int i = 1; i <= numSteps; i++)
        {
            sensitivities[i-1] = i.ToString();
        }

        m_XSwitch.Options = sensitivities;
        m_YSwitch.Options = sensitivities;

        m_XSwitch.CurrentlySelectedIndex = m_XSensitivity - 1;
        m_YSwitch.CurrentlySelectedIndex = m_YSensitivity - 1;
    }

    private void LoadMenu()
    {
        m_InvertLook.isOn = BubblesGame.GetPlayerPrefsBool("invertCameraY");
        m_OriginalInvert = m_InvertLook.isOn;

        // Inverse of the mapping in ApplySettings: a stored 0.8 gives (0.8 - 0.5) * 10 = 3, shown
        // as "3" at index 2.
        m_XSensitivity = Mathf.RoundToInt((BubblesGame.GetPlayerPrefsFloat("cameraSensitivityX") - 0.5f) * 10.0f);
        m_YSensitivity = Mathf.RoundToInt((BubblesGame.GetPlayerPrefsFloat("cameraSensitivityY") - 0.5f) * 10.0f);

        // The shown values now match the stored ones, so Apply starts disabled.
        ToggleApply(false);

        SetupCameraSwitches();
    }

    public override bool OnMenuCancel()
    {
        m_MenuCanceled.Signal();
        FadeCloseMenuThenHandle(new VoidDelegate(ReturnToPreviousMenu));

        return true;
    }

    public override void OnMenuClick(string name)
    {
        if (name.Equals("Apply"))
        {
            m_ButtonPressed.Signal();
            ApplyThenSelectBack();
        }        
        else if (name.Equals("Back"))
        {
            m_ButtonPressed.Signal();
            // Raises the menu manager's cancel event instead of closing directly, so closing goes
            // through the cancel handling.
            MenuManager.Instance.SignalCancelEvent();
        }
    }

    public void ReturnToPreviousMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);     
    }

    public void Update()
    {
        bool anyChanges = false;
        anyChanges |= (m_OriginalInvert != m_InvertLook.isOn);
        anyChanges |= (m_XSwitch.CurrentlySelectedIndex != m_XSensitivity - 1);
        anyChanges |= (m_YSwitch.CurrentlySelectedIndex != m_YSensitivity - 1);

        // ToggleApply runs only when the result flips, not on every frame.
        if (anyChanges != m_applyEnabled)
        {
            ToggleApply(anyChanges);
        }
    }

    public void ApplyThenSelectBack()
    {
        ApplySettings();
        // Applying disables the Apply button, so focus moves to Back instead of staying on a
        // button that can't be used.
        SelectOption(m_BackButton);        
    }

    private void ApplySettings()
    {
        m_OriginalInvert = m_InvertLook.isOn;
        BubblesGame.SetPlayerPrefsValue("invertCameraY", m_OriginalInvert);

        m_XSensitivity = m_XSwitch.CurrentlySelectedIndex + 1;
        // Step 3 (index 2) is stored as 0.5 + 3 / 10 = 0.8, so steps 1 to 10 cover 0.6 to 1.5.
        BubblesGame.SetPlayerPrefsValue("cameraSensitivityX", 0.5f + m_XSensitivity/10.0f);
        
        m_YSensitivity = m_YSwitch.CurrentlySelectedIndex + 1;
        BubblesGame.SetPlayerPrefsValue("cameraSensitivityY", 0.5f + m_YSensitivity / 10.0f);

        BubblesGame.BubblesInstance.SaveGame();
        ToggleApply(false);
    }

    /// <summary>
    /// Makes the Apply button usable and shows its label, or reverses both; the text lookup
    /// includes inactive objects so a hidden label can be shown again.
    /// </summary>
    private void ToggleApply(bool showApply)
    {
        m_applyEnabled = showApply;

        Button applyButton = m_ApplyButton.GetComponentInChildren<Button>();
        if (applyButton != null)
        {
            applyButton.interactable = showApply;
        }
        Text applyText = m_ApplyButton.GetComponentInChildren<Text>(true);
        if (applyText != null)
        {
            applyText.gameObject.SetActive(showApply);
        }
    }
}
