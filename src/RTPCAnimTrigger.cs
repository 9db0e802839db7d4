using UnityEngine;
using Discord;

public class RTPCAnimTrigger : AnimationTriggerBase
{
    /// <summary>
    /// Provide the RTPC that you want to gather the value from
    /// </summary>
    public string m_RTPCSource = string.Empty;

    /// <summary>
    /// Damping value that allows for values to smooth on exponential curve. Value must be positive
    /// </summary>
    [Range(0,10)]
    public float m_Damping;

    /// <summary>
    /// Maximum rate of reduction in Anim Trigger per second. Lower values slows value, higher values speeds down the resetting
    /// </summary>
    [Range(0f, 60f)]
    public float m_MaxDecayRate = 60.0f;

    /// <summary>
    /// Mapping curve to use to convert RTPC raw values to the anim trigger range
    /// </summary>
    public AnimationCurve m_Mapping = new AnimationCurve(
        new Keyframe(-48.0f, 0.0f),
        new Keyframe(-12.0f, 0.1f),
        new Keyframe(0.0f, 1.0f));

    /// <summary>
    /// The name of the pulse state, if the pulse is not unlocked then this script will output zero until it is
    /// </summary>
    public string m_PulseState = string.Empty;

    private float m_Value;

    void Update()
    {
        if(!MusicSync.Exists)
        {
            return;
        }

        if ( !string.IsNullOrEmpty(m_PulseState) && !MusicSync.Instance.IsPulseUnlocked(m_PulseState) )
        {
            m_Value = 0.0f;
            return;
        }

        // The raw value is mapped through the curve and clamped to 0–1. With the default curve,
        // -12 maps to 0.1 and 0 maps to 1.
        float value = MusicSync.Instance.GetRTPCValue(m_RTPCSource);
        float targetValue = Mathf.Clamp01(m_Mapping.Evaluate(value));

        // A damping of 0 gives a factor of 1, so the value jumps straight to the target. Larger
        // damping moves it more slowly.
        float dampingValue = Mathf.Exp(Time.deltaTime * m_Damping * -1);
        float dampedValue = Mathf.Lerp(m_Value, targetValue, dampingValue);

        // Rises follow the damping alone, but falls are capped at m_MaxDecayRate per second. For
        // example, at 2/s and 60 fps a fall is at most about 0.033 per frame.
        if ( dampedValue < m_Value )
        {
            // prohibit a rapid slide to the lower value
            float delta = m_Value - dampedValue;
            delta = Mathf.Min(m_MaxDecayRate * Time.deltaTime, delta);
            dampedValue = m_Value - delta;
        }

        m_Value = dampedValue;
    }

    public override float GetAnimationValue()
    {
        return m_Value;
    }
}
