/*
 * Trigger that keeps adding the fixed-step time elapsed since its previous call, scaled by an
 * optional speed trigger. The first call counts from time zero.
 */
using UnityEngine;

public class TimerSwitch : AnimationTriggerBase
{
    public AnimationTriggerBase m_SpeedMultiplier;
    private float m_CurrentValue ;
    private float m_LastSampleTime;


    public override float GetAnimationValue()
    {
        float timeDelta = Time.fixedTime - m_LastSampleTime;
        m_LastSampleTime = Time.fixedTime;

        if (m_SpeedMultiplier != null)
        {
            timeDelta *= m_SpeedMultiplier.GetAnimationValue();
        }

        m_CurrentValue += timeDelta;

        return m_CurrentValue;
    }

}
