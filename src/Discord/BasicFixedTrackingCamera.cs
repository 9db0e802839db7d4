/*
 * Leaves the camera where it is and, each update while the linked player is claimed, turns it to
 * face the player's follow position with gravity's local up, then applies that pose with a fixed
 * field of view.
 */
namespace Discord
{
	using UnityEngine;

	public class BasicFixedTrackingCamera : CameraMonoBehaviour
	{
		public float	m_FieldOfView = 60.0f;
		
		private GravityOrientation		m_orientation;
		private PlayerSpecificMonoBehaviour m_PlayerLinkage;

		private bool m_valid = false;

		protected void ValidateReferences()
		{
			if (!m_valid)
			{
				bool valid = true;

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
			// Nothing happens unless both references connected in Awake.
			if (m_valid && m_PlayerLinkage.IsClaimed)
			{
				Vector3 playerPos = m_PlayerLinkage.Player.FocusFollow.CompletePosition;
				Vector3 direction = playerPos - transform.position;

				transform.rotation = Quaternion.LookRotation(direction.normalized, m_orientation.LocalUp);

				ApplyState(transform.position, m_orientation.LocalUp, m_FieldOfView);
			}
		}
	}
}
