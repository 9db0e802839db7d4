/*
 * Moves a rigidbody through a list of target points in a loop, easing each leg with a cosine
 * curve. PositionAnimator creates one SineWavePositionInterpolator per leg in FixedUpdate,
 * starting from the current position. It advances the interpolator by the fixed time step and
 * moves the body to the interpolated position. When a leg completes, the next target is taken,
 * wrapping back to the first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SineWavePositionInterpolator
{
    private Vector3 m_Target;
    private Vector3 m_Offset;
    private float m_CurrentParameter;
    private float m_ParameterScale;

    public SineWavePositionInterpolator(Vector3 currentPosition, Vector3 targetPosition, float speed)
    {
        m_Target = targetPosition;
        m_Offset = currentPosition - targetPosition;
        float mag = m_Offset.magnitude;
        // The parameter runs from 0 to 1 over distance divided by speed seconds. For example, 4
        // units at speed 2 takes 2 seconds.
        m_ParameterScale = speed / mag;

        m_CurrentParameter = 0;
    }
    
    float CurrentFraction()
    {
        // Fraction of the offset still remaining: 1 at parameter 0 (start position) and 0 at
        // parameter 1 (target), with the motion slowest at both ends.
        return (Mathf.Cos(m_CurrentParameter * Mathf.PI) + 1) * 0.5f;
    }

    public Vector3 CurrentPosition()
    {
        return m_Target + CurrentFraction() * m_Offset;
    }

    public bool Update(float time)
    {
        m_CurrentParameter = Mathf.Clamp(m_CurrentParameter + time * m_ParameterScale, 0, 1);

        return m_CurrentParameter >= 1.0f;
    }
}

public class PositionAnimator : MonoBehaviour
{
    public List<Vector3> m_Targets;
    public float m_Speed;

    private SineWavePositionInterpolator m_CurrentInterpolator;
    private int m_NextTarget = 0;
    private Rigidbody m_Body;

    void Start()
    {
        if ( m_Targets.Count > 0 )
        {
            m_Body = GetComponent<Rigidbody>();
        }
    }
	
    void FixedUpdate()
    {
        if ( m_CurrentInterpolator == null && m_Targets.Count > 0 )
        {
            m_CurrentInterpolator = new SineWavePositionInterpolator(transform.position, m_Targets[m_NextTarget], m_Speed);
            ++m_NextTarget;
            if ( m_NextTarget >= m_Targets.Count )
            {
                m_NextTarget = 0;
            }
        }

        if ( m_CurrentInterpolator == null )
        {
            return;
        }

        var interpolationComplete = m_CurrentInterpolator.Update(Time.fixedDeltaTime);
        // The body is moved on the completing step too, so it reaches the target exactly before
        // the leg is cleared.
        m_Body.MovePosition(m_CurrentInterpolator.CurrentPosition());

        if ( interpolationComplete )
        {
            m_CurrentInterpolator = null;
        }
    }
}
