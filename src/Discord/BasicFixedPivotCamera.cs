/*
 * Each update while m_valid holds, the linked player is claimed and a pivot is set, the camera is
 * placed on the line from the pivot through the player, beyond the player and raised along
 * gravity's local up, then aimed back at the pivot. The target direction and distance go to
 * separate smoothers before the pose is applied.
 */
namespace Discord
{
	using UnityEngine;

	public class BasicFixedPivotCamera : CameraMonoBehaviour
	{
		public Transform m_Pivot;
		public float	m_FieldOfView = 60.0f;
		public float	m_HeightAbovePlayer = 1.0f;
		public float	m_DistanceBehindPlayer = 3.0f;
		
		public SmoothDirection m_SmoothOffset = new SmoothDirection(3.0f);
		public SmoothFloat m_SmoothOffsetDist = new SmoothFloat(3.0f);

		private GravityOrientation		m_orientation;
		private PlayerSpecificMonoBehaviour m_PlayerLinkage;

		private bool m_valid = false;

		protected void ValidateReferences()
		{
			if (!m_valid)
			{
				bool valid = true;

				// &= does not short-circuit, so both references are attempted even if the first
				// fails; m_valid is true only when both connect.
				valid &= this.ConnectOrAddReference(ref m_orientation);
				valid &= this.ConnectOrAddReference(ref m_PlayerLinkage);

				m_valid = valid;
			}
		}

		void Awake()
		{
			ValidateReferences();
		}

		public override void UpdateState()
		{
			if (m_valid && m_PlayerLinkage.IsClaimed && m_Pivot != null)
			{
				m_SmoothOffset.SetTrackingRate(1.0f);

				Vector3 playerPos = m_PlayerLinkage.Player.FocusFollow.CompletePosition;
				Vector3 toPlayer = playerPos - m_Pivot.position;

				float dist = toPlayer.magnitude;

				// Example: pivot at the origin, player at (0,0,4), 3 behind and 1 up along y gives
				// (0,1,7), a distance of about 7.07.
				Vector3 _offset = toPlayer.normalized * (dist + m_DistanceBehindPlayer) + m_orientation.LocalUp * m_HeightAbovePlayer;
				float _distance = _offset.magnitude;
				// set these values as targets
				m_SmoothOffsetDist.Value = _distance;
				m_SmoothOffset.Value = _offset.normalized;

				m_SmoothOffset.Update(Time.deltaTime);
				m_SmoothOffsetDist.Update(Time.deltaTime);

				// Lerp current values
				Vector3 cameraPosition = m_Pivot.position + m_SmoothOffset.Value * m_SmoothOffsetDist.Value;
				Vector3 lookDirection = m_Pivot.position - cameraPosition;

				// apply
				transform.position = cameraPosition;
				transform.rotation = Quaternion.LookRotation(lookDirection, m_orientation.LocalUp);

				ApplyState(transform.position, m_orientation.LocalUp, m_FieldOfView);
			}
		}
	}
}
