/*
 * Switch that enables the referenced image effect on Show and disables it on Hide, without reading
 * the passed params.
 */
using UnityEngine;

public class ExtraShaderSwitch : ExtraSwitch
{
    public UnityStandardAssets.ImageEffects.PostEffectsBase m_Target;

    public override void Show(ExtraParams param)
    {
        m_Target.enabled = true;
    }

    public override void Hide(ExtraParams param)
    {
        m_Target.enabled = false;
    }
}
