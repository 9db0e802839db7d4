using UnityEngine;

/// <summary>
/// While enabled, pushes this object's Rigidbody by m_Force each physics step, in local space when
/// m_LocalSpace is set.
/// </summary>
public class Force : MonoBehaviour
{
	public Vector3 m_Force = new Vector3(0.0f, 0.0f, 10.0f);
	public ForceMode m_Mode = ForceMode.Acceleration;
	public bool m_LocalSpace = true;

	void FixedUpdate()
	{
		Vector3 force = m_LocalSpace ? transform.TransformDirection(m_Force) : m_Force;
		GetComponent<Rigidbody>().AddForce(force, m_Mode);
	}
}
