using UnityEngine;

/// \brief Extension of `ExtraSwitch` for showing and hiding objects.
///
/// Use this to turn on or off `GameObject`s.
public class ExtraObjectSwitch : ExtraSwitch
{
    /// \brief GameObject to activate or deactivate.
    public GameObject m_Target;

    public override void Show(ExtraParams param)
    {
        // m_Target must be assigned; param is unused.
        m_Target.SetActive(true);
    }

    public override void Hide(ExtraParams param)
    {
        m_Target.SetActive(false);
    }
}
