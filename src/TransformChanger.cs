/*
 * Holds per-transform appearance and physics data. Each TransformChangerMapping pairs a transform
 * prefab with a light colour, particle colour and gradient, a jump-pulse prefab, and material
 * setups plus wind, gravity and mass values for the bubble and the eye. It also carries a scale
 * and a size state name. TransformChangerSettings holds the list of mappings, a default mapping
 * and default body materials. JumpPulseSpawner finds a mapping by prefab reference and falls back
 * to the default.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

[System.Serializable]
public class TransformChangerMapping
{
    /// <summary>
    /// Matched by reference against the active transform prefab; the first matching entry wins.
    /// </summary>
    public GameObject       m_Transform;
    
    /// <summary>
    /// Colour picker without alpha, in HDR with brightness 0 to 8 and exposure range 0.125 to 3.
    /// </summary>
    [ColorUsageAttribute(false, true, 0.0f, 8.0f, 0.125f, 3.0f)]
    public Color            m_LightColour;
    public Color            m_ParticleEffectColour;
    public Gradient         m_ParticleEffectGradient;

    public GameObject       m_JumpPulsePrefab;

    public List<MaterialChanger.SetupColour>    m_BubColours    = new List<MaterialChanger.SetupColour>();
    public List<MaterialChanger.SetupValue >    m_BubValues     = new List<MaterialChanger.SetupValue>();
    public float                                m_BubbleWind;
    public float                                m_BubbleGravity = 0f;
    public float                                m_BubbleMass    = 0f;

    public List<MaterialChanger.SetupColour>    m_EyeColours    = new List<MaterialChanger.SetupColour>();
    public List<MaterialChanger.SetupValue >    m_EyeValues     = new List<MaterialChanger.SetupValue>();
    public float                                m_EyeWind;

    public float                                m_Scale;

    public string                               m_SizeStateValue = "Normal";

    public float                                m_EyeFloatiness = 0.0f;
    public float                                m_EyeMass;
}

public class TransformChangerSettings : MonoBehaviour 
{
    public List<TransformChangerMapping>        m_TransformMappings  = new List<TransformChangerMapping>();
    /// <summary>
    /// Created up front so it is never null; it is used when no mapping matches the active prefab.
    /// </summary>
    public TransformChangerMapping              m_DefaultMapping     = new TransformChangerMapping();


    public List<MaterialChanger.SetupColour>    m_DefaultBodyColours = new List<MaterialChanger.SetupColour>();
    public List<MaterialChanger.SetupValue >    m_DefaultBodyValues  = new List<MaterialChanger.SetupValue>();
}
