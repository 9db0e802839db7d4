/*
 * Pushes animator parameter changes to every Animator under this object, inactive children
 * included, once the object is enabled after boot. Each bool, int and float value is first written
 * to a per-type cache keyed by parameter name, so SetCachedParameters can later replay the latest
 * value of each parameter. This lets animators that were inactive when a value was set catch up.
 * Triggers are not cached and reach only animators that are active at the moment of the call.
 */
using Discord;

using UnityEngine;
using System.Collections.Generic;

public class AnimationParameterSetter : EventReceiverMonoBehaviour
{
    /// <summary>
    /// Stays null until OnEnable runs with BootLoader.Booted set; every method treats null as
    /// having no animators to drive, but the caches are still written.
    /// </summary>
    private Animator[]  m_Animators;
    /// <summary>
    /// Later writes to the same name replace earlier ones, so each cache holds only the latest
    /// value per parameter.
    /// </summary>
    private ValueDictionary<bool>   m_CachedBoolParameters  = new ValueDictionary<bool>();
    private ValueDictionary<int>    m_CachedIntParameters   = new ValueDictionary<int>();
    private ValueDictionary<float>  m_CachedFloatParameters = new ValueDictionary<float>();

    
    /// <summary>
    /// Replays the whole cache to each usable animator in the order bool, int, float; a name that
    /// was set with two different types is sent once under each type.
    /// </summary>
    public void SetCachedParameters()
    {
        if (m_Animators != null)
        {
            int count = m_Animators.Length;

            for (int index = 0; index < count; ++index)
            {
                Animator animator = m_Animators[index];

                // The implicit bool check on a Unity object is false for a destroyed animator, and
                // isActiveAndEnabled skips disabled ones, which therefore miss these writes until
                // the next replay.
                if (animator && animator.isActiveAndEnabled)
                {
                    foreach (KeyValuePair<string, bool> parameterPair in m_CachedBoolParameters.Data)
                        animator.SetBool(parameterPair.Key, parameterPair.Value);

                    foreach (KeyValuePair<string, int> parameterPair in m_CachedIntParameters.Data)
                        animator.SetInteger(parameterPair.Key, parameterPair.Value);

                    foreach (KeyValuePair<string, float> parameterPair in m_CachedFloatParameters.Data)
                        animator.SetFloat(parameterPair.Key, parameterPair.Value);
                }
            }
        }
    }

    /// <summary>
    /// The array is rebuilt on every enable, so animators added since the last enable are picked
    /// up; before boot the previous array, null the first time, is kept.
    /// </summary>
    void OnEnable()
    {
        if (BootLoader.Booted)
            m_Animators = GetComponentsInChildren<Animator>(true);
    }

    /// <summary>
    /// A trigger is not recorded anywhere, so an animator that is inactive now never receives it.
    /// </summary>
    public void SetTrigger(string parameter)
    {
        if (m_Animators != null)
        {
            int count = m_Animators.Length;

            for (int index = 0; index < count; ++index)
            {
                Animator animator = m_Animators[index];

                if (animator && animator.isActiveAndEnabled)
                    animator.SetTrigger(parameter);
            }
        }
    }

    public void SetParameter(string parameter, bool value)
    {
        // The value is cached before the push, so it is kept for a later SetCachedParameters call
        // even when m_Animators is still null.
        m_CachedBoolParameters[parameter] = value;

        if (m_Animators != null)
        {
            int count = m_Animators.Length;

            for (int index = 0; index < count; ++index)
            {
                Animator animator = m_Animators[index];

                if (animator && animator.isActiveAndEnabled)
                    animator.SetBool(parameter, value);
            }
        }
    }

    public void SetParameter(string parameter, int value)
    {
        m_CachedIntParameters[parameter] = value;

        if (m_Animators != null)
        {
            int count = m_Animators.Length;

            for (int index = 0; index < count; ++index)
            {
                Animator animator = m_Animators[index];

                if (animator && animator.isActiveAndEnabled)
                    animator.SetInteger(parameter, value);
            }
        }
    }

    public void SetParameter(string parameter, float value)
    {
        m_CachedFloatParameters[parameter] = value;

        if (m_Animators != null)
        {
            int count = m_Animators.Length;

            for (int index = 0; index < count; ++index)
            {
                Animator animator = m_Animators[index];

                if (animator && animator.isActiveAndEnabled)
                    animator.SetFloat(parameter, value);
            }
        }
    }
}
