/*
 * Pushes a rigidbody on music pulses. The pre-trigger applies m_PreForce and the trigger applies
 * m_Force, both in the same force mode, which defaults to an upward impulse.
 */
using UnityEngine;
using Discord;

public class PhysicsPulseResponse : MusicPulseResponse
{
	public Rigidbody m_Body;
	public ForceMode m_ForceMode = ForceMode.Impulse;
	public Vector3 m_PreForce = VectorUtils.up3;
	public Vector3 m_Force = VectorUtils.up3;
	
	public override void OnPreTrigger( MusicPulseSource source, int note )
	{
		if( m_Body != null )
		{
			m_Body.AddForce( m_PreForce, m_ForceMode );
		}
	}
	
	public override void OnTrigger( MusicPulseSource source, int note )
	{
		if( m_Body != null )
		{
			m_Body.AddForce( m_Force, m_ForceMode );
		}
	}
}
