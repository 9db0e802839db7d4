/*
 * Allows LOD disabling only as its rigidbody base does. On disable, it puts the transform back to
 * the world pose captured on enable.
 */
using UnityEngine;

public class LODResponder_Joint : LODResponder_RigidBody
{
	Vector3			m_OriginalPosition;
	Quaternion		m_OriginalOrientation;
	
	void OnEnable()
	{
		m_OriginalPosition = transform.position;
		m_OriginalOrientation = transform.rotation;
	}

	void OnDisable()
	{
		transform.position = m_OriginalPosition;
		transform.rotation = m_OriginalOrientation;
	}
}
