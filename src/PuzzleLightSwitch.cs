/*
 * Trigger that gives 1 while the assigned light activator is active, enabled and on, and 0
 * otherwise.
 */
using UnityEngine;

public class PuzzleLightSwitch : AnimationTriggerBase
{
    public LightActivator m_PuzzleLightActivator;

    public override float GetAnimationValue()
    {
        if ( m_PuzzleLightActivator != null && m_PuzzleLightActivator.isActiveAndEnabled && m_PuzzleLightActivator.IsOn )
        {
            return 1.0f;
        }

        return 0.0f;
    }
}
