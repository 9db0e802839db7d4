using UnityEngine;

/// <summary>
/// Turns this object at m_TurnRate degrees a second to face a forced point if one is set, else
/// the object it was told to look at, else back to its starting local rotation.
/// </summary>
public class BubbleLookAt : MonoBehaviour
{
	public float m_TurnRate = 180.0f;

	GameObject m_Target;
	bool m_Forced;
	Vector3 m_ForcedPoint;
	bool m_HasRest;
	Quaternion m_RestRotation;

	public void LookAtObject(GameObject target)
	{
		m_Target = target;
	}

	public void ForceLook(Vector3 point)
	{
		m_Forced = true;
		m_ForcedPoint = point;
	}

	public void ClearForceLook()
	{
		m_Forced = false;
	}

	void Update()
	{
		if (!m_HasRest)
		{
			m_HasRest = true;
			m_RestRotation = transform.localRotation;
		}

		float step = m_TurnRate * Time.deltaTime;
		if (m_Forced || m_Target != null)
		{
			Vector3 direction = (m_Forced ? m_ForcedPoint : m_Target.transform.position) - transform.position;
			if (direction.sqrMagnitude > 0.0001f)
			{
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), step);
			}
		}
		else
		{
			transform.localRotation = Quaternion.RotateTowards(transform.localRotation, m_RestRotation, step);
		}
	}
}
