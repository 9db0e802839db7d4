/*
 * Top-level options hub that routes to the camera, video and extras submenus. Opening pauses the
 * game and shows one control image, chosen the same way as in OptionsMenuHandler. The Camera,
 * Video and Extras buttons signal an event, fade, and then open their submenu on a new layer for
 * player 0. Each Open method remembers the button that opened it, so focus returns there when the
 * submenu closes. Cancel and Back both end in a fade, an unpause and the menu closing.
 */
using UnityEngine;
using Discord.Extern;
using Discord;

public class OptionsNavMenuHandler : MenuHandler
{
    private GameEvent m_ButtonPressed = new GameEvent();
    private GameEvent m_MenuCanceled = new GameEvent();

    public GameObject m_CameraSettingsPrefab;
    public GameObject m_VideoSettingsPrefab;
    public GameObject m_ExtrasMenuPrefab;

    public GameObject m_CameraButton;
    public GameObject m_VideoButton;
    public GameObject m_ExtrasButton;

    public GameObject m_ControllerImage;
    public GameObject m_KeyboardRightImage;
    public GameObject m_KeyboardLeftImage;
    public GameObject m_KeyboardFrenchImage;

    private GameObject m_ReturnButton;

    override public bool ContainsSelectables()
    {
        return true;
    }

    /// <summary>
    /// No settings are loaded here; only the control image changes, and nothing changes when no
    /// player has claimed the menu.
    /// </summary>
    public override void OnMenuOpen()
    {
        PauseManager.PauseGame(this);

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
    /// The remembered button is selected once and then cleared, so later focus changes leave the
    /// selection alone.
    /// </summary>
    public override void OnMenuGainFocus()
    {
        if (m_ReturnButton != null)
        {
            SelectOption(m_ReturnButton);
            m_ReturnButton = null;
        }
    }

	public override bool OnMenuCancel()
	{
		m_MenuCanceled.Signal();
		FadeCloseMenuThenHandle(ReturnToPauseMenu);
        return true;
	}

    /// <summary>
    /// A name that matches no branch does nothing.
    /// </summary>
    public override void OnMenuClick(string name)
    {
        if (name.Equals("Camera"))
        {
            m_ButtonPressed.Signal();
            FadeThenHandle(OpenCamera);
        }
        else if (name.Equals("Video"))
        {
            m_ButtonPressed.Signal();
            FadeThenHandle(OpenVideo);

        }
        else if (name.Equals("Extras"))
        {
            m_ButtonPressed.Signal();
            FadeThenHandle(OpenExtras);
        }
        else if (name.Equals("Back"))
        {
            m_ButtonPressed.Signal();
            MenuManager.Instance.SignalCancelEvent();
        }
    }

    /// <summary>
    /// Submenus always open for player 0, whichever player clicked.
    /// </summary>
    public void OpenCamera()
    {
        MenuManager.OpenPlayerMenu(m_CameraSettingsPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
        m_ReturnButton = m_CameraButton;
    }

    public void OpenVideo()
    {
        MenuManager.OpenPlayerMenu(m_VideoSettingsPrefab, PlayerSessionManager.GetPlayer(0), MenuOpenBehavior.addToNewLayer);
        m_ReturnButton = m_VideoButton;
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
}
