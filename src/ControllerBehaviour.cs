using UnityEngine;

/// <summary>
/// Body controller of a prototype shape: follows a target point, steering its velocity towards the
/// target's velocity plus the offset to the target, changed by at most m_MaxAcceleration a second.
/// </summary>
public class ControllerBehaviour : MonoBehaviour
{
	public float m_EyeHeight = 6.0f;
	public float m_MaxAcceleration = 5.0f;

	Vector3 m_Velocity;

	public void InitialisePosition(Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
		m_Velocity = Vector3.zero;
	}

	/// <summary>
	/// Called once per physics step.
	/// </summary>
	public void FollowTarget(Vector3 target, Vector3 velocity)
	{
		float dt = Time.fixedDeltaTime;
		Vector3 desired = velocity + (target - transform.position);
		m_Velocity = Vector3.MoveTowards(m_Velocity, desired, m_MaxAcceleration * dt);
		transform.position += m_Velocity * dt;

		Vector3 flat = new Vector3(m_Velocity.x, 0.0f, m_Velocity.z);
		if (flat.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.LookRotation(flat);
		}
	}
}
