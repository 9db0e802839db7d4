/*
 * Allows LOD disabling only while the object's rigidbody sleeps, or when it has none. A found body
 * is cached.
 */
using UnityEngine;

public class LODResponder_RigidBody : LODResponderMonoBehaviour
{
	Rigidbody	m_Body;

	public override bool CanDisable()
	{
		if (m_Body == null)
		{
			m_Body = GetComponent<Rigidbody>();
		}

		if (m_Body != null)
		{
			return m_Body.IsSleeping();
		}

		return true;
	}
}
