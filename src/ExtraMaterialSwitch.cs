/*
 * Swaps a MaterialChanger's colours, values, override material and lerp speed between the
 * replacement's settings and a snapshot of the target's first settings. On the first enable after
 * boot, it adds a second MaterialChanger to this object to hold that snapshot. Show copies from
 * m_Replacement and Hide copies back from the snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

using Discord;

/// \brief Extension of `ExtraSwitch` for changing the renderer materials.
///
/// Use this to update the `MaterialChanger.m_Targets` parameters for a given target.
public class ExtraMaterialSwitch : ExtraSwitch
{
    /// \brief Target material changer.
    public MaterialChanger m_Target;
    /// \brief Source material changer copied to `m_Target` when `Show` is called.
    public MaterialChanger m_Replacement;

    MaterialChanger m_original;
    /// <summary>
    /// Ensures the snapshot is taken only once, so it keeps the target's first settings rather than
    /// replacement ones applied later.
    /// </summary>
    bool m_started = false;

    /// <summary>
    /// The snapshot is made before base.OnEnable registers the switch, because registration may
    /// call Hide, which reads m_original.
    /// </summary>
    protected override void OnEnable()
    {
        if (BootLoader.Booted && !m_started)
        {
            m_original = gameObject.AddComponent<MaterialChanger>();
            CopyParameters(m_Target, ref m_original);

            m_started = true;
        }
        base.OnEnable();
    }

    public override void Show(ExtraParams param)
    {
        CopyParameters(m_Replacement, ref m_Target);
    }

    public override void Hide(ExtraParams param)
    {
        CopyParameters(m_original, ref m_Target);
    }

    /// <summary>
    /// Lists are cleared and refilled so dest keeps its own list objects, and the override material
    /// is cloned. The new targets are applied only while dest is active in the hierarchy.
    /// </summary>
    static void CopyParameters(MaterialChanger src, ref MaterialChanger dest)
    {
        dest.m_Colours.Clear();
        dest.m_Colours.AddRange(src.m_Colours);
        dest.m_Values.Clear();
        dest.m_Values.AddRange(src.m_Values);
        dest.m_MaterialOverride = src.m_MaterialOverride != null ? new Material(src.m_MaterialOverride) : null;
        dest.m_LerpSpeed = src.m_LerpSpeed;

        if (dest.gameObject.activeInHierarchy)
        {
            dest.SetTargets(dest.m_TargetObjects);
        }
    }

    static void ChangeParameters(MaterialChanger src, ref MaterialChanger dest)
    {
        dest.m_Colours = src.m_Colours;
        dest.m_Values = src.m_Values;
        dest.m_MaterialOverride = src.m_MaterialOverride;
        dest.m_LerpSpeed = src.m_LerpSpeed;

        if (dest.gameObject.activeInHierarchy)
        {
            dest.SetTargets(dest.m_TargetObjects);
        }
    }
}
