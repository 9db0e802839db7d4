using UnityEngine;

/// <summary>
/// Spins this object about its local up axis at m_SpinVelocity degrees a second while enabled.
/// </summary>
public class Spinner : MonoBehaviour
{
	public float m_SpinVelocity = 1.0f;

	void Update()
	{
		transform.localRotation = transform.localRotation * Quaternion.Euler(0.0f, m_SpinVelocity * Time.deltaTime, 0.0f);
	}
}
