using System.Collections.Generic;
using UnityEngine;

/// \brief Extension of `ExtraSwitch` for showing and hiding lists of objects.
///
/// Use this to change switch a list of `GameObject`s with another list.
public class ExtraReplaceSwitch : ExtraSwitch
{
    /// \brief Original list of object.
    public List<GameObject> m_Originals;

    /// \brief Replacement list of objects.
    public List<GameObject> m_Targets;

    public override void Show(ExtraParams param)
    {
        // Originals are hidden before targets are shown, and the reverse on Hide, so both lists
        // are never active together.
        ListSetActive(param, m_Originals, false);
        ListSetActive(param, m_Targets, true);
    }

    public override void Hide(ExtraParams param)
    {
        ListSetActive(param, m_Targets, false);
        ListSetActive(param, m_Originals, true);
    }

    /// <summary>
    /// param is unused; every list entry must be non-null.
    /// </summary>
    void ListSetActive(ExtraParams param, List<GameObject> objects, bool active)
    {
        for (int i = 0, count = objects.Count; i < count; ++i)
        {
            objects[i].SetActive(active);
        }
    }
}
