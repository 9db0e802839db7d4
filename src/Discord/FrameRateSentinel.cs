/*
 * Measures each frame's duration with a Stopwatch, averages the per-frame rates into a current FPS
 * over windows of about a quarter second, and counts spikes of over 50 ms and over 200 ms. A
 * coroutine sends the current FPS as a tracking event about every five seconds, and Update sends
 * spike events under a shared cooldown, both only while PlayerSessionManager exists.
 * CheckSentinelExists attaches the component to the boot loader's GameObject and enables it.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections;

namespace Discord
{
    public class FrameSentinelMsg : DListNode < FrameSentinelMsg >
    {
        public long m_DeadTick; // This is a HighPerformanceCounter tick, not a game tick or time.
        public string m_Message;
    }

    public class FrameRateSentinel : MonoBehaviour
    {
        //=====================================================================
        #region Constants
        const int c_TargetFPS = 50;
        #endregion
        //=====================================================================
        #region Attributes
        private Stopwatch m_Timer;
        private long m_PrevTicks;

        private long m_Spikes;
        private long m_CriticalSpikes;
        private long m_BadFrames;
        private long m_BadFrameTotal;

        private long m_FlashTicks;
        private bool m_Flash = true;

        /// <summary>
        /// Starts at 60 so no frame counts as bad before the first averaging window closes.
        /// </summary>
        private long m_CurrentFPS = 60;
        private long m_FPSSum = 0;
        private long m_FramesSinceFPSCheck = 0;

        /// <summary>
        /// Because this starts at zero, no spike report can be sent until Time.time passes
        /// m_TrackingInterval.
        /// </summary>
        private float m_LastSpikeSent = 0f;
        private float m_TrackingInterval = 5f;
        #endregion
        //=====================================================================
        #region Public Functions
        private void Start()
        {
            StartCoroutine(FrameRateSentinel_OccasionalTrackingUpdate());
        }
        private IEnumerator FrameRateSentinel_OccasionalTrackingUpdate()
        {
            while(true)
            {
                // Each wait varies by up to 0.1 seconds either side of m_TrackingInterval.
                yield return YieldUtils.Seconds(m_TrackingInterval + UnityEngine.Random.Range(-0.1f, 0.1f));
                if(PlayerSessionManager.Exists)
                    PlayerSessionManager.Instance.SendTrackingPerPlayer("fps", true, (int)m_CurrentFPS, 0, 0);
            }
        }

        private void Update()
        {
            // Lazy init m_Timer
            if (m_Timer == null)
            {
                m_Timer = Stopwatch.StartNew();
                m_PrevTicks = m_Timer.ElapsedTicks;
            }

            long currentTicks = m_Timer.ElapsedTicks;
            long quarterSecondTicks = Stopwatch.Frequency / 4;
            long fiftyMSTicks = Stopwatch.Frequency / 20;
            long twoHundredMSTicks = Stopwatch.Frequency / 5;

            long diffTicks = currentTicks - m_PrevTicks;
            m_PrevTicks = currentTicks;

            // A zero difference is skipped to avoid dividing by zero; with a Stopwatch frequency
            // of 10,000,000, a 200,000-tick frame (20 ms) adds 50 to the sum.
            if(diffTicks > 0)
            {
                m_FPSSum += (Stopwatch.Frequency / diffTicks);
                m_FramesSinceFPSCheck++;
            }

            // Each window closes once the accumulated time passes a quarter second, and only the
            // quarter second is subtracted so any overshoot carries into the next window;
            // m_CurrentFPS becomes the mean of the per-frame rates, e.g. 15 frames summing 900
            // give 60.
            m_FlashTicks += diffTicks;
            if (m_FlashTicks > quarterSecondTicks && m_FramesSinceFPSCheck > 0)
            {
                m_FlashTicks -= quarterSecondTicks;
                m_Flash = !m_Flash;
                m_CurrentFPS = m_FPSSum / m_FramesSinceFPSCheck;
                m_FPSSum = 0;
                m_FramesSinceFPSCheck = 0;
            }

            // m_BadFrames rises by one per frame while the average is under 50 and falls by one
            // otherwise, staying within 0 to 120, while m_BadFrameTotal only grows.
            if (m_CurrentFPS < c_TargetFPS)
            {
                m_BadFrames = (long)Mathf.Min(m_BadFrames + 1, 120);
                m_BadFrameTotal++;
            }
            else
            {
                m_BadFrames = (long)Mathf.Max(m_BadFrames - 1, 0);
            }

            // Because of the else-if, a frame over 200 ms counts only as a critical spike;
            // milliseconds comes from ticks, e.g. 3,000,000 ticks at a frequency of 10,000,000
            // gives 300.
            if (diffTicks > twoHundredMSTicks)
            {
                long milliseconds = diffTicks / (Stopwatch.Frequency / 1000);
                // [fps_critical_spike] tracking event for 200ms+ spikes
                m_CriticalSpikes++;
                // Critical and ordinary spike reports share one cooldown, so at most one is sent
                // per m_TrackingInterval seconds of game time.
                if (PlayerSessionManager.Exists && Time.time-m_LastSpikeSent > m_TrackingInterval)
                {
                    m_LastSpikeSent = Time.time;
                    PlayerSessionManager.Instance.SendTrackingPerPlayer("fps_critical_spike", true, (int)milliseconds, (int)m_CriticalSpikes, 0);
                }
            }
            else if (diffTicks > fiftyMSTicks)
            {
                // [fps_spike] tracks 50ms+ spikes one at a time instead of cumulative time.
                long milliseconds = diffTicks / (Stopwatch.Frequency / 1000);
                m_Spikes++;
                if (PlayerSessionManager.Exists && Time.time-m_LastSpikeSent > m_TrackingInterval)
                {
                    m_LastSpikeSent = Time.time;
                    PlayerSessionManager.Instance.SendTrackingPerPlayer("fps_spike", true, (int)milliseconds, (int)m_Spikes, 0);
                }
            }
        }
        #endregion
        //=====================================================================
        #region Private Functions
        private void SendTrackingEvent(string eventName, int value)
        {
            if (Tracking.Exists)
            {
            }
        }
        /// <summary>
        /// Gets or adds the component on the boot loader's GameObject and enables it so Update
        /// runs.
        /// </summary>
        public static void CheckSentinelExists(BootLoaderMonoBehaviour boot)
        {
            FrameRateSentinel sentinel = ExtendedMonoBehaviour.CheckForOrAddComponent<FrameRateSentinel>(boot.gameObject, true);
            sentinel.enabled = true;
        }
        #endregion
    }
}
