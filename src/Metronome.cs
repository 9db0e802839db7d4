/*
 * Signals m_Tick once per beat at m_BPM and keeps m_TickActive true for the first 0.1 s of each
 * beat; m_GameStarted is signalled once at Start.
 */
using System.Collections;
using Discord;

public class Metronome : PlayerSpecificMonoBehaviour
{

    public float                    m_BPM;
    float                           m_BPS;
    float                           m_SPB;
    float                           m_TickLength = 0.1f;
    public bool                     m_TickActive;
    GameEvent                       m_Tick      = new GameEvent();
    GameEvent                       m_GameStarted  = new GameEvent();


    void Awake()
    {
        // Example: 120 BPM gives 2 beats per second and 0.5 s per beat; the period is fixed here,
        // so later changes to m_BPM have no effect.
        m_BPS = m_BPM / 60;
        m_SPB = (1 / m_BPS);
    }
    void Start()
    {
        StartCoroutine(BeatAndWait(m_SPB));
        m_GameStarted.Signal();
    }

	IEnumerator BeatAndWait(float waitTime)
    {
        m_Tick.Signal();
        m_TickActive = true;
        yield return YieldUtils.Seconds(m_TickLength);
        m_TickActive = false;
        // The two waits add up to one beat period, so the signals stay m_SPB apart.
        yield return YieldUtils.Seconds(waitTime - m_TickLength);
        // Each beat starts a fresh coroutine instead of looping inside this one.
        StartCoroutine(BeatAndWait(m_SPB));
    }
}
