/*
 * Drives the view from a disabled child camera, copying its clip planes, this transform's pose and
 * its field of view.
 */
using UnityEngine;
using Discord;

public class LevelExitCamera : CameraMonoBehaviour
{
	public Camera			m_DummyCamera = null;
	public float			m_Fov = 60.0f;

	public override void OnCameraActivation()
	{
		// The child camera is disabled, so it only supplies settings.
		m_DummyCamera = GetComponentInChildren< Camera >( true );
		m_DummyCamera.enabled = false;
	}

    public override void UpdateState()
    {
		if ( !PauseManager.IsGamePaused )
		{
			ApplyClippingPlanes( m_DummyCamera.nearClipPlane, m_DummyCamera.farClipPlane );
			ApplyState( transform.position, transform.rotation, m_DummyCamera.fieldOfView );
		}
    }
}
