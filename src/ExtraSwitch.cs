/*
 * Base for components that register with ExtrasManager under m_RegisterName when enabled and
 * unregister when disabled, both only after boot. Subclasses override Show and Hide.
 */
using UnityEngine;

using Discord;

/// \brief Base class for extra switches.
public class ExtraSwitch : ExtendedMonoBehaviour
{
    /// <summary>
    /// Key the manager groups switches under; several switches can share one name.
    /// </summary>
    public string m_RegisterName;
    
    protected virtual void OnEnable()
    {
        if (BootLoader.Booted)
        {
            ExtrasManager.CallWhenInstanced(new VoidDelegate(Register));
        }
    }

    protected virtual void OnDisable()
    {
        if (BootLoader.Booted)
        {
            ExtrasManager.Unregister(this);
        }
    }

    public virtual void Show(ExtraParams param)
    {

    }

    public virtual void Hide(ExtraParams param)
    {

    }

    void Register()
    {
        ExtrasManager.Register(this);
    }
}
