/*
 * Puts the first child Rigidbody back at this object's origin and launches it with m_Velocity; the
 * negative starting age forces a launch on the first Update, then again after each m_ResetTime
 * seconds.
 */
using UnityEngine;
using Discord;

public class Shooter : MonoBehaviour {

	public float m_ResetTime = 10f;
	public Vector3 m_Velocity = VectorUtils.right3;

	private Rigidbody m_Target;
	private float m_Age = -1f;

	void Start ()
	{
		m_Target = GetComponentInChildren<Rigidbody>();
	}
	
	void Update ()
	{
		if (m_Age > m_ResetTime || m_Age < 0f)
		{
			m_Target.transform.localPosition = VectorUtils.zero3;
			m_Target.velocity = m_Velocity;
			m_Target.angularVelocity = VectorUtils.zero3;
			m_Age = 0f;
		}

		m_Age += Time.deltaTime;
	}
}
