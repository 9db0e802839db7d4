/*
 * Shows one of two inspector-set strings in the sibling UI Text, chosen by the input device of the
 * player that claimed this object. The device is read once when the object is claimed and then
 * polled every frame, but the text is rebuilt only when the device actually changes. Gamepads 0 to
 * 3 select the gamepad string, mouse and keyboard select the other, and any other device blanks
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;
using Discord;
using Discord.DInput;

public class DeviceSpecificText : PlayerSpecificMonoBehaviour
{
    public string m_GamepadText;
    public string m_KeyMouseText;

    private Text m_Text;
    /// <summary>
    /// Starts at None so the first real device always differs and triggers a text update.
    /// </summary>
    private PlayerInputDevice m_CurrDevice = PlayerInputDevice.None;

    private LocalisedString m_Localiser;

    private bool IsGamePad
    {
        get
        {
            return m_CurrDevice == PlayerInputDevice.Gamepad0 || m_CurrDevice == PlayerInputDevice.Gamepad1 || m_CurrDevice == PlayerInputDevice.Gamepad2 || m_CurrDevice == PlayerInputDevice.Gamepad3;
        }
    }

    private bool IsKeyMouse
    {
        get
        {
            return m_CurrDevice == PlayerInputDevice.MouseKeyboard;
        }
    }

    private string GetLocalisedText(string original)
    {
        // Cached after the first call whatever string is passed next; SetDevice clears it on a
        // device change so the new device's string gets its own localiser.
        if (m_Localiser == null)
        {
            m_Localiser = new LocalisedString(original, false);
        }

        return m_Localiser.Value;
    }

    private void UpdateText()
    {
        if (m_Text == null)
        {
            m_Text = GetComponent<Text>();
        }

        if (IsGamePad)
        {
            m_Text.text = GetLocalisedText(m_GamepadText);
        }
        else if (IsKeyMouse)
        {
            m_Text.text = GetLocalisedText(m_KeyMouseText);
        }
        else
        {
            m_Text.text = string.Empty;
        }
    }

    private void SetDevice(PlayerInputDevice device)
    {
        if (m_CurrDevice != device)
        {
            // Dropped before UpdateText, otherwise the cached localiser would return the previous
            // device's string.
            m_Localiser = null;
            m_CurrDevice = device;

            UpdateText();
        }
    }

    protected override void OnClaimedByPlayer(PlayerSession player)
    {
        SetDevice(player.m_InputDevice);
    }

    void Update()
    {
        // While unclaimed the text keeps its last value; polling picks up device switches
        // mid-session.
        if (IsClaimed)
        {
            SetDevice(Player.m_InputDevice);
        }
    }
}
