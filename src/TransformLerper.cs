/*
 * Each frame, after updates, eases this object's position, rotation and scale toward m_Target,
 * moving by a fraction of dt times speed of the remaining gap.
 */
using UnityEngine;

public class TransformLerper : MonoBehaviour
{
	public Transform m_Target    = null;
	public float m_LerpPositionSpeed = 1;
	public float m_LerpRotationSpeed = 1;
	public float m_LerpScaleSpeed = 1;

	private void LateUpdate()
	{
		// delta time
		float dt = Time.deltaTime;

		// Skips frames with a zero delta time, such as while time is stopped.
		if (dt > 0)
		{

			// update the position
			if(m_LerpPositionSpeed > 0)
			{
				// At 60 fps and speed 1, each step covers about 1/60 of the gap, so the object
				// slows as it closes in. Lerp clamps the fraction at 1.
				transform.position = Vector3.Lerp(transform.position, m_Target.position, dt * m_LerpPositionSpeed);
			}
			if(m_LerpRotationSpeed > 0)
			{
				transform.rotation = Quaternion.Lerp(transform.rotation, m_Target.rotation, dt * m_LerpRotationSpeed);
			}
			if(m_LerpScaleSpeed > 0)
			{
				transform.localScale = Vector3.Lerp(transform.localScale, m_Target.lossyScale, dt * m_LerpScaleSpeed);
			}
		}
	}
}
