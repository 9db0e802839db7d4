/*
 * Marks a spherical zone of radius m_Radius, drawn in edit mode as a translucent green sphere.
 */
using UnityEngine;

public class ScatterBlocker : MonoBehaviour
{
	public float m_Radius;

	public void DrawBlockerGizmo()
	{
		if (!Application.isPlaying)
		{
			Gizmos.color = new Color( 0.25f, 1.0f, 0.0f, 0.5f );

			Gizmos.DrawSphere( transform.position, m_Radius );
		}
	}
}
