/*
 * Base trigger whose overridable GetAnimationValue supplies a float value; this base returns zero.
 */
using UnityEngine;

public class AnimationTriggerBase : MonoBehaviour
{
    public virtual float GetAnimationValue()
    {
        return 0.0f;
    }
}
