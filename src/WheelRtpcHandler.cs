/*
 * Turns the absolute spin rate of a child WheelAnimator into wheel audio each frame. The rate is
 * smoothed by RtpcLerp, switches the playlist sound on or off, picks one of six speed states and
 * sets how fast a triangle oscillator runs, whose output goes to the ScaleRiseRtpc. Start must run
 * before Update, because it builds both helpers.
 */
using System.Collections.Generic;
using UnityEngine;

public class WheelRtpcHandler : MonoBehaviour
{
    public string m_rtpc;
    public List<ScaleRise> m_ScaleRises = new List<ScaleRise>();
    private ScaleRiseRtpc m_riseRtpc;
    public float m_MaxRotationRatio = 2.0f;
    public float m_MaxGroundSpeed = 25.0f;

    private SoundObject m_SoundObject = null;

    private Avatar m_Avatar;

    private WheelAnimator m_wheelAnimator;

    private float m_timeSpinning;

    private float m_localRate = 0.0f;
    private float m_lastRotate = 0.0f;

    private RtpcLerp m_rtpcLerp;

    private bool m_bPlayingSound = false;

    private string[] m_wheelSpeedArray = {"One","Two","Three","Four","Five","Five" };

    private void Start()
    {
        m_riseRtpc = new ScaleRiseRtpc();
        m_SoundObject = GetComponentInParent<SoundObject>();
        m_riseRtpc.Initialise(m_rtpc, m_SoundObject, 0f, m_MaxRotationRatio, m_ScaleRises);
        m_Avatar = Avatar.Instance;
        m_wheelAnimator = GetComponentInChildren<WheelAnimator>();
        m_timeSpinning = 0.0f;

        m_rtpcLerp = new RtpcLerp(0.75f, 0.5f);
    }

    /// <summary>
    /// Posts the play or stop event only when the request differs from m_bPlayingSound, so calling
    /// it every frame sends nothing new.
    /// </summary>
    void PlaySound(bool play)
    {
        if (play && !m_bPlayingSound)
        {
            m_SoundObject.Handle.PostEvent("Play_JoyWheelArpPlaylist");
            m_bPlayingSound = true;
        }

        else if (!play && m_bPlayingSound)
        {
            m_SoundObject.Handle.PostEvent("Stop_JoyWheelArpPlaylist");
            m_bPlayingSound = false;
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        PlaySound(false);
    }

    // Update is called once per frame
    void Update()
    {
        m_riseRtpc.Update(GetRtpcValueToSend());
    }

    /// <summary>
    /// Smooths a target value: big jumps or forced breaks are taken at once, while smaller changes
    /// start at most one new lerp per 0.03 s, with the pending value held in m_bufferValue.
    /// </summary>
    class RtpcLerp
    {
        public RtpcLerp(float lerpTime, float lerpBreakValue)
        {
            m_finalValue = 0.0f;
            m_bufferValue = 0.0f;
            m_startLerpTime = 0.0f;
            m_lerpWaitTime = 0.03f;
            m_lerpTime = lerpTime;
            m_lerpBreakValue = lerpBreakValue;
        }

        public float Update(float target, bool breakLerp)
        {
            float currentTime = Time.time;
            bool bWaitCompleted = m_startLerpTime == 0.0f || ((currentTime - m_startLerpTime) > m_lerpWaitTime);

            // A jump above m_lerpBreakValue from the current target, or breakLerp, takes the new
            // value at once; for example, 0.2 to 1.0 with a break value of 0.5.
            if (Mathf.Abs(target - m_targetValue) > m_lerpBreakValue || breakLerp)
            {
                m_bufferValue = target;
                bWaitCompleted = true;
            }
            else if (bWaitCompleted && m_bufferValue != m_finalValue)
            {
                // Once the wait is over, the buffered value becomes the target and the incoming
                // value is kept in the buffer.
                float swap = target;
                target = m_bufferValue;
                m_bufferValue = swap;
            }

            if (m_targetValue != target)
            {
                if (bWaitCompleted)
                {
                    m_targetValue = target;
                    m_startLerpTime = Time.time;
                    m_startLerpValue = m_finalValue;
                }
                else
                {
                    // Still inside the 0.03 s wait, so the change is stored for a later frame
                    // instead of restarting the lerp.
                    m_bufferValue = target;
                }
            }

            float lerpTime = breakLerp ? m_lerpTime / 2.0f : m_lerpTime;
            
            if (m_targetValue != m_finalValue)
            {
                float t = (Time.time - m_startLerpTime) / lerpTime;
                t = Mathf.Min(t, 1f);
                m_finalValue = Mathf.Lerp(m_startLerpValue, m_targetValue, t);
            }
            else
            {
                m_startLerpTime = 0.0f;
            }

            return m_finalValue;
        }

        float m_finalValue;
        float m_targetValue;
        float m_bufferValue;
        float m_startLerpTime;
        float m_startLerpValue;
        float m_lerpWaitTime;
        float m_lerpTime;
        float m_lerpBreakValue;
    }

    float GetRtpcValueToSend()
    {
        float chosenRate = 0.0f;

        if (m_wheelAnimator == null)
        {
            m_wheelAnimator = GetComponentInChildren<WheelAnimator>();
        }

        float ratio = 0.0f;
        if (m_wheelAnimator != null)
        {
            ratio = Mathf.Abs( m_wheelAnimator.WheelSpinRate);
        }
        else
        {
            ratio = m_MaxRotationRatio;
        }

        // A rising spin passes breakLerp, so speed-ups are followed quickly, in half the lerp
        // time, while slow-downs ease out over the full 0.75 s.
        m_localRate = m_rtpcLerp.Update(ratio, ratio > m_lastRotate);
        m_lastRotate = ratio;


        // when we get to very low values, stop the wheel sound
        if (Mathf.Abs(m_localRate) < 0.01f)
        {
            PlaySound(false);
        }
        else
        {
            PlaySound(true);
        }
  
        float speedRatio = m_localRate / m_MaxRotationRatio;

        int numWheelStates = 6;

        // value should be 1.0 / 7, and is divided evenly across the six wheel states
        float stateBandWidth = 1.0f / ((float)numWheelStates + 1.0f);

        // Bands are 1/7 wide: a max ratio of 2 and a local rate of 1 give 0.5, below 4/7, so the
        // state is Four. Ratios at or above 6/7 set no state, and the previous one stays.
        for (int i = 0; i < numWheelStates; i++)
        {
            if (speedRatio < stateBandWidth * (float)(i + 1))
            {
                AkSoundEngine.SetState("JoyWheelSpeed", m_wheelSpeedArray[i]);
                break;
            }
        }

        speedRatio /= 2.0f; //Decreasing the effective transposition...bah
        speedRatio += 0.5f; //Transpose up to normal signed pitch value

        // Falls back to 0.011 s when deltaTime is zero, so the oscillator keeps advancing.
        float timeIncrement = Time.deltaTime == 0.0f ? 0.011f : Time.deltaTime;
        m_timeSpinning += timeIncrement * speedRatio;

        float positionInOscCycle = (m_timeSpinning - Mathf.Floor(m_timeSpinning));
        // Triangle wave over one cycle: a fraction of 0 gives -1, 0.25 gives 0 and 0.5 gives 1.
        float oscVal = Mathf.Min(2.0f * positionInOscCycle, 2.0f * (1.0f - positionInOscCycle)) * 2.0f - 1.0f;   //Scale it to be between -1 and 1, as opposed to 0 and 1.

        // Maps -1..1 onto 0..m_MaxRotationRatio. The spin rate only sets how fast this oscillates:
        // 0.5 cycles per second when still, and 1 at m_MaxRotationRatio.
        chosenRate = m_MaxRotationRatio / 2.0f + oscVal * (m_MaxRotationRatio / 2.0f);

        return chosenRate;
    }
}
