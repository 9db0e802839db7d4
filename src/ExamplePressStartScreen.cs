/*
 * Shows a custom overlay and waits for any player to join. The join callback only sets a flag; the
 * next Update then releases the overlay, signals the pressed-start event and finishes the state.
 */
using UnityEngine;

using Discord;

public class ExamplePressStartScreen : GameState
{
    public GameObject m_ScreenPrefab;

    private bool m_Done = false;
    private bool m_AlmostDone = false;

    private GameEvent m_PressedStart = new GameEvent();

    public override void OnBoot()
    {
        SetAsTriggeredByFinish();
    }

    void OnEnable()
    {
        // Overlay setup and the join handler are registered only once the boot loader has booted,
        // and OnDisable checks the same flag before removing the handler.
        if(BootLoader.Booted)
        {
            ScreenOverlayManager.RequestOverlay(this);
            ScreenOverlayManager.UseCustomOverlay(m_ScreenPrefab);

            PlayerSessionManager.AddPlayerJoinHandler(OnNewPlayer);
        }
    }

    void OnDisable()
    {
        if(BootLoader.Booted)
        {
            PlayerSessionManager.RemovePlayerJoinHandler(OnNewPlayer);
        }
    }

    void OnNewPlayer(PlayerSession player)
    {
        m_AlmostDone = true;
    }

    void Update()
    {
        if(m_AlmostDone && !m_Done)
        {
            ScreenOverlayManager.ReleaseOverlay(this);
            ScreenOverlayManager.StopUsingCustomOverlay(m_ScreenPrefab);

            m_PressedStart.Signal();
            Finish();
        }
    }
}
