using UnityEngine;
using Discord;

/// <summary>
/// Overview camera that stays where it is placed and turns to the tracked object at m_TurnRate
/// degrees a second. m_CanSwitch is set once it faces the tracked object (within about a degree).
/// </summary>
public class LevelOverviewCamera : CameraMonoBehaviour
{
	public Transform m_ThingToTrack;
	public bool m_CanSwitch;
	public float m_FieldOfView = 60.0f;
	public float m_TurnRate = 90.0f;

	public override void UpdateState()
	{
		m_CanSwitch = false;
		if (m_ThingToTrack != null)
		{
			Vector3 direction = m_ThingToTrack.position - transform.position;
			if (direction.sqrMagnitude > 0.0001f)
			{
				Quaternion target = Quaternion.LookRotation(direction, VectorUtils.up3);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, target, m_TurnRate * Time.deltaTime);
				m_CanSwitch = Vector3.Dot(transform.forward, direction.normalized) > 0.9998f;
			}
		}
		ApplyState(transform.position, transform.rotation, m_FieldOfView);
	}
}
