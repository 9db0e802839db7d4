/*
 * Camera that looks from its own position at the claimed player's focus-follow position, using
 * GravityOrientation for up, and applies that view with a fixed field of view. References connect
 * once in Awake; nothing updates unless both connected and a player is claimed.
 */
using UnityEngine;
using Discord;

public class WindPitCamera : CameraMonoBehaviour
{
	GravityOrientation m_orientation;
	PlayerSpecificMonoBehaviour m_PlayerLinkage;
    public float m_FieldOfView = 60.0f;

    bool m_valid;

    public float m_IgnoreMotionLength = 0.3f;
    bool m_TargetHasBeenSet;
    Vector3 m_LastTargetPosition;

	protected void ValidateReferences()
	{
        if(!m_valid)
        {
            bool isValid = true;

            isValid &= ConnectOrAddReference<GravityOrientation>(ref m_orientation);
            isValid &= ConnectOrAddReference<PlayerSpecificMonoBehaviour>(ref m_PlayerLinkage);

            // If either connection fails the camera stays invalid and UpdateState does nothing.
            m_valid = isValid;
        }
	}

    void Awake()
    {
        ValidateReferences();

        m_TargetHasBeenSet = false;
    }

	public override void UpdateState()
	{
        if(m_valid && m_PlayerLinkage.IsClaimed)
        {
            Vector3 target = m_PlayerLinkage.Player.FocusFollow.CompletePosition;
            if (m_TargetHasBeenSet)
            {
                // Adjust target to reduce weirdness from sudden shifting of look direction.
                Vector3 motion = target - m_LastTargetPosition;
                float motionLen = motion.magnitude;
                if (motionLen < m_IgnoreMotionLength)
                {
                    // Small moves are damped by their own length ratio: with 0.3, a 0.15 move
                    // becomes 0.075, while moves of 0.3 or more pass unchanged.
                    motion *= motionLen / m_IgnoreMotionLength;
                    target = m_LastTargetPosition + motion;
                }
            }
            m_LastTargetPosition = target;
            // The first update after Awake uses the raw target as the starting point.
            m_TargetHasBeenSet = true;
            Vector3 lookRay = target - transform.position;
            transform.rotation = Quaternion.LookRotation(lookRay.normalized, m_orientation.LocalUp);
            
            ApplyState(transform.position, m_orientation.LocalUp, m_FieldOfView);
        }
	}
}
