/*
 * Once booted, turns the object before each camera's cull so its forward axis points at that
 * camera, using the camera's up as its up.
 */
using UnityEngine;

namespace Discord
{
	public class RotateToFaceCamera : MonoBehaviour
	{
		// Unity callbacks

		private void OnEnable ()
		{
			if (BootLoader.Booted)
			{
				CameraPreCullSignal.Listen (FaceCamera);
			}
		}

		private void OnDisable ()
		{
			if (BootLoader.Booted)
			{
				CameraPreCullSignal.StopListening (FaceCamera);
			}
		}

		private void FaceCamera ()
		{
			Vector3 lookAt = Camera.current.transform.position - transform.position;
			transform.rotation = Quaternion.LookRotation (lookAt, Camera.current.transform.up);
		}
	}
}
