/*
 * Camera image effect that combines the rendered frame with three render targets through one
 * shader. Each frame OnRenderImage checks support and creates the material if needed. It then
 * binds the source and the bright, mask and mask-depth targets as textures and blits through pass
 * 0. If resources are unavailable, the frame is copied through unchanged.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent (typeof (Camera))]
[AddComponentMenu ("Bubbles/Multi World Mask Effect")]
[ImageEffectAllowedInSceneView]
class MultiWorldMaskEffect : PostEffectsBase
{
    public Shader m_Shader;

    public AutoRenderTarget m_BrightWorld;
    public AutoRenderTarget m_MaskWorld;
    public AutoRenderTarget m_MaskWorldDepth;

    private Material m_Material;
 
    public override bool CheckResources ()
    {
        CheckSupport (true);
        

        m_Material = CheckShaderAndCreateMaterial(m_Shader, m_Material);

        if (!isSupported)
            ReportAutoDisable ();
        return isSupported;
    }

    /// <summary>
    /// ImageEffectOpaque makes this run after opaque geometry and before transparent geometry is
    /// drawn.
    /// </summary>
    [ImageEffectOpaque]
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        if (!CheckResources ())
        {
            Graphics.Blit (source, destination);
            return;
        }

        m_Material.SetTexture( "_MainTex", source);
        m_Material.SetTexture("_BrightWorldTex", m_BrightWorld.Target );
        m_Material.SetTexture( "_MaskWorldTex", m_MaskWorld.Target );
        m_Material.SetTexture("_MaskWorldDepth", m_MaskWorldDepth.Target );
        
        Graphics.Blit(source, destination, m_Material, 0);
    }    
}
