/*
 * Keeps the referenced Animator enabled only while this component is enabled.
 */
using UnityEngine;

public class AnimationEnabler : MonoBehaviour
{
    public Animator m_Animator;

    void OnEnable()
    {
        m_Animator.enabled = true;
    }

    void OnDisable()
    {
        m_Animator.enabled = false;
    }
}
