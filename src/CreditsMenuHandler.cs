/*
 * Plays the credits animation while the game is paused and drives the Animator's "Speed" parameter
 * from a speed axis every frame. The skip button ends the credits through the menu manager's
 * cancel event. Negative speeds play backwards only after EnableRewind has been called and before
 * DisableRewind.
 */
using UnityEngine;
using Discord;

public class CreditsMenuHandler : MenuHandler
{
    public int m_SpeedFactor = 3;

    private bool m_rewindEnable = false;

    private Animator m_Anim = null;

    private InputMap m_Input = null;
    private InputAxis m_SpeedControls = null;
    private InputButton m_SkipButton = null;

    public override void OnMenuOpen()
    {
        PauseManager.PauseGame(this);

        LoadMenu();
    }

    public override void OnMenuGainFocus()
    {
        LoadMenu();
    }

    private void LoadMenu()
    {
        if (m_Anim == null)
        {
            m_Anim = GetComponent<Animator>();
        }
        if (m_Input == null)
        {
            m_Input = GetComponent<InputMap>();
            m_SpeedControls = m_Input.GetInput<InputAxis>("Speed");
            m_SkipButton = m_Input.GetInput<InputButton>("Skip");
        }
        m_Anim.SetFloat("Speed", 1f);
    }

    /// <summary>
    /// Returns false, leaving the cancel unhandled, while the speed axis is held or was just
    /// released.
    /// </summary>
    public override bool OnMenuCancel()
    {
        if (m_SpeedControls.WasJustReleased || m_SpeedControls.IsHeld)
        {
            return false;
        }

        FadeCloseMenuThenHandle(new VoidDelegate(ReturnToPreviousMenu));
        return true;
    }

    public void ReturnToPreviousMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    public void AnimationCompleteEvent()
    {
        MenuManager.Instance.SignalCancelEvent();
    }

    public void DisableRewind()
    {
        m_rewindEnable = false;
    }

    public void EnableRewind()
    {
        m_rewindEnable = true;
    }

    public void Update()
    {
        if (m_SkipButton.WasJustPressed)
        {
            AnimationCompleteEvent();
        }
        else
        {
            float speed = m_SpeedControls.Value * m_SpeedFactor;

            float speedSign = Mathf.Sign(speed);

            // Slow inputs snap to normal speed in their direction: an axis of 0.2 times 3 gives
            // 0.6, so speed becomes 1, and an axis of 0 also gives 1 because Mathf.Sign(0) is 1.
            if (Mathf.Abs(speed) < 1f)
            {
                speed = speedSign;
            }

            // Without rewind, a backward input freezes the credits at speed 0.
            if (!m_rewindEnable && speedSign < 0f)
            {
                speed = 0f;
            }

            m_Anim.SetFloat("Speed", speed);
        }
    }
}
