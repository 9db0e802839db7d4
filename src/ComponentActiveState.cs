using UnityEngine;

// DEFINITION: Switches the state of the components to the specified values
public class ComponentActiveState : MonoBehaviour
{
    [System.Serializable]
    public class ActiveState
    {
        public     Component            m_Component;
        public     StateTargetType      m_TargetType;
        public     bool                 m_State;
    }
    public  enum    StateTargetType
    {
        T_Behaviour = 0,
        T_Collider = 1,
        T_Renderer = 2
    }
    public ActiveState[]    m_Values;

    void OnEnable()
    {
        if( m_Values != null )
        {
            for( int i = 0, lim = m_Values.Length; i < lim; ++i )
            {
                if( m_Values[i].m_Component != null )
                {
                    // Each cast assumes m_TargetType matches the component; a mismatch gives null
                    // and throws. Any Behaviour (Animator, Light...) counts as T_Behaviour.
                    switch( m_Values[i].m_TargetType )
                    {
                        // Set the bahaviour to the value
                        case StateTargetType.T_Behaviour:
                            ( m_Values[i].m_Component as Behaviour ).enabled    = m_Values[i].m_State;
                            break;

                        // Set the renderer to the value
                        case StateTargetType.T_Renderer:
                            ( m_Values[i].m_Component as Renderer ).enabled        = m_Values[i].m_State;
                            break;

                        // Set the collider to the value
                        case StateTargetType.T_Collider:
                            ( m_Values[i].m_Component as Collider ).enabled        = m_Values[i].m_State;
                            break;
                    }
                }
            }
        }
    }

    // EFFECT: Attempts to figure out the type of component we're trying to set based on the component stored in the variable, otherwise needs setting manually
    void OnValidate()
    {
        if( m_Values != null )
        {
            for( int i = 0, lim = m_Values.Length; i < lim; ++i )
            {
                if( m_Values[i].m_Component != null )
                {
                    // A component matching none of the three keeps its manual type.
                    if( ( m_Values[i].m_Component as Behaviour ) != null )
                    {
                        m_Values[i].m_TargetType    = StateTargetType.T_Behaviour;
                    }
                    if( ( m_Values[i].m_Component as Renderer ) != null )
                    {
                        m_Values[i].m_TargetType    = StateTargetType.T_Renderer;
                    }
                    if( ( m_Values[i].m_Component as Collider ) != null )
                    {
                        m_Values[i].m_TargetType    = StateTargetType.T_Collider;
                    }
                }
            }
        }
    }
}
