using UnityEngine;

/// <summary>
/// Gobbler AI state: while enabled, moves straight at the player's avatar at m_Speed units a
/// second, facing the way it goes.
/// </summary>
public class AIStateChasePlayer : MonoBehaviour
{
	public float m_Speed = 5.0f;

	protected virtual bool GetTarget(out Vector3 target)
	{
		target = transform.position;
		if (Avatar.Instance == null)
		{
			return false;
		}
		target = Avatar.Instance.GroundPosition;
		return true;
	}

	protected virtual void Update()
	{
		Vector3 target;
		if (GetTarget(out target))
		{
			Vector3 direction = target - transform.position;
			if (direction.sqrMagnitude > 0.0001f)
			{
				transform.position = Vector3.MoveTowards(transform.position, target, m_Speed * Time.deltaTime);
				transform.rotation = Quaternion.LookRotation(direction);
			}
		}
	}
}
