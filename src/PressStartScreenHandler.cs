/*
 * Level picker on the press-start screen. Start reads max and current level from pending session
 * data, or else from player 0's saved data, clamps them, and shows the current level's logo with
 * sprites for that progress. Update pulses the selection image and moves the selection left or
 * right within 0..m_MaxLevel. Submit or Start runs HandleAccept, which signals "LevelSelected"
 * with a LevelMessage carrying the chosen level; m_Hiding blocks further input from then on.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class PressStartScreenHandler : MonoBehaviour
{
    public Animator m_Animator;
    
    public PressStartNavUI[] m_NavControls;

    public Sprite[] m_SelectionSprites;
    public Sprite[] m_DotSprites;
    public Sprite[] m_FrameSprites;
    
    private InputMap m_Input;
    private InputAxis2D m_Navigate;
    private InputButton m_Accept;
    private InputButton m_Start;

    /// <summary>
    /// -1 means no logo shown; ActivateLogo compares against it.
    /// </summary>
    private int m_CurrentLogo = -1;
    private int m_MaxLevel = -1;
    private int m_CurrentSelect = -1;

    private GameEvent m_MenuNavigated = new GameEvent();
    private GameEvent m_MenuSubmit = new GameEvent();

    private bool m_Hiding;
    private float m_Pulse;
    private SmoothFloat m_PulseBrightness = new SmoothFloat(1f, 0f);
    
    void Start()
    {
        m_Input = GetComponent<InputMap>();
        m_Navigate = m_Input.GetInput<InputAxis2D>("Navigate");

        m_Accept = m_Input.GetInput<InputButton>("Submit");
        m_Start = m_Input.GetInput<InputButton>("Start");

        int maxLevelID = 0;
        int currLevelID = 0;

        if (PlayerSessionManager.HasPendingData)
        {
            maxLevelID = PlayerSessionManager.GetPendingDataInt("MaxLevelID");
            currLevelID = PlayerSessionManager.GetPendingDataInt("LevelID");
        }
        else
        {
            PlayerSession player = PlayerSessionManager.GetPlayer(0);
            if (player != null)
            {
                maxLevelID = player.Data.GetInt("MaxLevelID");
                currLevelID = player.Data.GetInt("LevelID");
            }
        }

        // Quick boot takes the current level from PlayState instead.
        if(LaunchController.QuickBoot)
        {
            currLevelID = PlayState.CurrentLevelID;
        }

        // e.g. max 2, current 4, limit 3: raised to 4, then capped at 3.
        maxLevelID = Mathf.Max(maxLevelID, currLevelID);
        maxLevelID = Mathf.Min(maxLevelID, BubblesGame.MaxLevelNumber);

        m_CurrentSelect = currLevelID;
        m_MaxLevel = maxLevelID;

        InitMenuSprites(currLevelID, maxLevelID);
    }

    private void InitMenuSprites(int targetLevelID, int maxLevelID)
    {
        PressStartNavUI control = ActivateLogo(targetLevelID);

        // Sprites change only when both indices are in range; frame and dot follow max progress,
        // selection follows the target level.
        if (maxLevelID < m_FrameSprites.Length && targetLevelID < m_FrameSprites.Length)
        {
            control.SetSprites(m_FrameSprites[maxLevelID], m_DotSprites[maxLevelID], m_SelectionSprites[targetLevelID]);
        }
    }

    void Update()
    {
        if (m_CurrentLogo >= 0 && m_CurrentLogo < m_NavControls.Length)
        {
            // Brightness eases toward 0 once hiding starts, otherwise toward 1.
            float brightness = m_PulseBrightness.SetAndUpdate(Time.deltaTime, m_Hiding ? 0f : 1f);
            // Alpha is brightness times a value between 0.5 and 1; the phase grows 3 radians per
            // second, wrapped at 2π, for a period of about 2.09 s.
            float pulse = Mathf.Cos(m_Pulse) * 0.5f + 0.5f;
            m_Pulse += Time.deltaTime * 3f;
            m_Pulse = Mathf.Repeat(m_Pulse, MathUtils.TWO_PI);
            m_NavControls[m_CurrentLogo].SetSelectAlpha(brightness * (pulse * 0.5f + 0.5f));
        }

        if(m_Hiding == false)
        {
            if(m_Navigate.WasJustPressed)
            {
                float horiz = m_Navigate.Value.x;
                // 0.05 acts as a dead zone on the horizontal axis.
                if(horiz > 0.05f)
                {
                    if(m_CurrentSelect < m_MaxLevel)
                    {
                        m_CurrentSelect++;
                        // Phase 0 gives cos = 1, so a new selection starts fully bright.
                        m_Pulse = 0f;
                        m_MenuNavigated.Signal();
                        SetSelection(m_CurrentSelect);
                    }
                }
                else if(horiz < -0.05f)
                {
                    if(m_CurrentSelect > 0)
                    {
                        m_CurrentSelect--;
                        m_Pulse = 0f;
                        m_MenuNavigated.Signal();
                        SetSelection(m_CurrentSelect);
                    }
                }
            }

            if (m_Accept.WasJustPressed || m_Start.WasJustPressed)
            {
                if (!m_Hiding)
                {
                    m_MenuSubmit.Signal();
                    StartCoroutine(HandleAccept());
                }
            }
        }
    }

    /// <summary>
    /// If the chosen level's logo is already showing, the animator's Hide plays. Otherwise an
    /// overlay covers the screen and every logo is turned off, since no index equals -1. Either way
    /// "LevelSelected" is signalled, and the overlay is released one frame later.
    /// </summary>
    private IEnumerator HandleAccept()
    {
        m_Hiding = true;

        if( m_CurrentLogo == m_CurrentSelect)
        {
            m_Animator.SetBool("Hide", true);
        }
        else
        {

            ScreenOverlayManager.RequestOverlay(this);

            yield return null;

            yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();

            ActivateLogo(-1);

            yield return null;
        }

        LevelMessage msg = new LevelMessage();
        msg.m_LevelID = m_CurrentSelect;

        GameFlow.SignalEvent("LevelSelected", msg);

        yield return null;

        ScreenOverlayManager.ReleaseOverlay(this);
        
        // while LevelSelected performs a set of load actions
        // we wait a little to encourage the screen to stay dark until the level load is activated
        yield return YieldUtils.Seconds(0.4f);
    }

    /// <summary>
    /// The loop runs only when the slot changes and shows just that slot's logo; -1 or an index
    /// past the array returns null.
    /// </summary>
    private PressStartNavUI ActivateLogo(int slot)
    {
        if(slot != m_CurrentLogo)
        {
            for(int i=0; i < m_NavControls.Length; ++i)
            {
                m_NavControls[i].SetLogoActive(i == slot);
            }

            m_CurrentLogo = slot;
        }

        if (m_CurrentLogo >= 0 && m_CurrentLogo < m_NavControls.Length)
        {
            return m_NavControls[m_CurrentLogo];
        }

        return null;
    }

    /// <summary>
    /// Only the selection sprite on the logo already shown changes; the logo itself stays on the
    /// starting level.
    /// </summary>
    private void SetSelection(int value)
    {
        m_NavControls[m_CurrentLogo].SetSelectSprite(m_SelectionSprites[value]);
    }
}
