using Discord;
using UnityEngine;

// DEFINITION: String-field based overrides you can attach to highlight game components only within a given scene
//             Useful for snow on the ground not cloud, or making specific lamps shake without others
//             Note - I would attach to all root objects to make sure it's accessible repeatedly
public class ComponentOverride : MonoBehaviour
{
    //PUBLIC FIELDS
    [System.Serializable]
    public class Override
    {
        public      string                                                  m_Override;
        public      string                                                  m_Value;
        [ColorUsage( true, true, 0, 8, 0.125f, 3 )]
        public      Color                                                   m_Color                             = Color.white;
    }
    public Override[]				                                        m_Overrides;

    // EFFECT: Fetches a text override
    public string GetOverride( string name )
    {
        if( m_Overrides != null )
        {
            for( int overrideIdx = 0, overrideLim = m_Overrides.Length; overrideIdx < overrideLim; ++overrideIdx )
            {
                // An entry with a null name throws here.
                if( m_Overrides[overrideIdx].m_Override.Equals( name ) )
                {
                    return m_Overrides[overrideIdx].m_Value;
                }
            }
        }
        return null;
    }

    // EFFECT: Fetches a colour override
    public bool GetOverrideColour( string name, out Color col )
    {
        if( m_Overrides != null )
        {
            for( int overrideIdx = 0, overrideLim = m_Overrides.Length; overrideIdx < overrideLim; ++overrideIdx )
            {
                if( m_Overrides[overrideIdx].m_Override.Equals( name ) )
                {
                    col = m_Overrides[overrideIdx].m_Color;
                    return true;
                }
            }
        }
        col = Color.black;
        return false;
    }
}
