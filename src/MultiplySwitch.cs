/*
 * Trigger whose value is the product of two other triggers' values, or zero when either one is
 * unassigned.
 */
using UnityEngine;

public class MultiplySwitch : AnimationTriggerBase
{
    public AnimationTriggerBase m_Trigger1;
    public AnimationTriggerBase m_Trigger2;

    public override float GetAnimationValue()
    {
        if ( m_Trigger1 != null && m_Trigger2 != null )
        {
            return m_Trigger1.GetAnimationValue() * m_Trigger2.GetAnimationValue();
        }

        return 0;
    }
}
