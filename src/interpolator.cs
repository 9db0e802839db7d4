/*
 * Turns a unit direction smoothly toward a target direction with exponential easing, can add a
 * spin from an external angular velocity, and reports the angular velocity of each step. Callers
 * set a target or a value, then call Update once per step with the elapsed time.
 */
using UnityEngine;
using Discord;

public class interpolator
{
	Vector3 m_Value;
	Vector3 m_AngVel;

	Vector3 m_ExternalAngVelocity;

	Vector3 m_TargetValue;

	float m_Responsiveness;

	public	interpolator()
	{
		m_Value = VectorUtils.forward3;
		m_AngVel = VectorUtils.zero3;
		m_TargetValue = m_Value;
		m_Responsiveness = 4.0f;
		m_ExternalAngVelocity = VectorUtils.zero3;
	}

	public Vector3 Value
	{
		get{ return m_Value; }
	}

	public Vector3 AngularVelocity
	{
		get{ return m_AngVel; }
	}

	public void SetTarget()
	{
		m_TargetValue = m_Value;
	}
	
	public void SetTarget( Vector3 newValue )
	{
		m_TargetValue = newValue;
	}

	public void SetValue( Vector3 newValue )
	{
		m_Value = newValue;
		m_TargetValue = newValue;
		m_AngVel = VectorUtils.zero3;
	}

	public void SetExternalAngularVelocity( Vector3 newValue )
	{
		m_ExternalAngVelocity = newValue;
	}
	public void Update( float time )
	{
		// Each step keeps exp(-time × 4) of the old direction; a 0.02 s step keeps about 92% and
		// blends in 8% of the target before renormalising.
		float decay = Mathf.Exp( -time*m_Responsiveness );
		float ratio = 1.0f - decay;

		Vector3 newVal = ratio * m_TargetValue + decay * m_Value;

		newVal.Normalize();

		// The external spin is applied as a first-order rotation, cross(ω, v) × time, and the
		// result is renormalised to stay a unit vector.
		newVal += Vector3.Cross( m_ExternalAngVelocity, newVal ) * time;

		newVal.Normalize();

		m_AngVel = Vector3.Cross( m_Value, newVal );

		// The magnitude of the cross product of two unit vectors is the sine of the angle between
		// them, so Asin gives that angle in radians.
		float angularSpeed = Mathf.Asin( m_AngVel.magnitude ) / time;

		m_AngVel = m_AngVel.normalized * angularSpeed;
		m_Value = newVal;
	}
}
