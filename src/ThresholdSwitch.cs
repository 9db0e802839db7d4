/*
 * Trigger that outputs m_HighOutput when another trigger's value reaches the threshold
 * (inclusive), and m_LowOutput otherwise, including when no trigger is set.
 */
using UnityEngine;

public class ThresholdSwitch : AnimationTriggerBase
{
    public AnimationTriggerBase m_Trigger;
    public float m_ThresholdValue = 0.5f;
    public float m_LowOutput = 0.0f;
    public float m_HighOutput = 1.0f;    

    public override float GetAnimationValue()
    {
        if (m_Trigger != null && m_Trigger.GetAnimationValue() >= m_ThresholdValue )
        {
            return m_HighOutput;
        }

        return m_LowOutput;
    }
}
