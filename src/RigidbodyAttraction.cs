/*
 * While the avatar's state carries the Attracting flag, pulls m_Body horizontally toward a point
 * in front of the avatar's eye. OnStateChange starts or stops the coroutine only when the flag
 * changes. While the body is within m_OverlapRadius of the eye, the coroutine adds a force from
 * CalcImpulse every fixed step. When the body is farther away, it waits a longer, timed interval
 * before checking again.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class RigidbodyAttraction : AvatarStateResponse
{
	public Rigidbody	m_Body;

	private bool		m_IsAttracting		= false;
	public float		m_AttractVel		= 1.5f;
	public float		m_AttractMaxVel 	= 5.0f;
	public float		m_AttractMaxForce 	= 20.0f;
	public float		m_AttractGain 		= 5.0f;
	public Vector3 		m_AttractOffset 	= VectorUtils.forward3;
	public float 		m_OverlapRadius 	= 15.0f;

	void OnDisable()
	{
		StopAllCoroutines();
		m_IsAttracting = false;
	}
    
    /// <summary>
    /// Uses a proportional velocity controller. The target velocity is toVel times the offset,
    /// clamped to maxVel, and the force is gain times the velocity error, clamped to maxForce. For
    /// example, a 2 unit offset with toVel 1.5 wants 3 units/s. A body moving at 1 has an error of
    /// 2, and gain 5 gives a force of 10, under the 20 cap. The offset is measured from this
    /// transform, not from the rigidbody.
    /// </summary>
    Vector3 CalcImpulse( Vector3 targetPosition,
         float toVel = 1.5f, float maxVel = 5.0f, float maxForce = 20.0f, float gain = 5.0f )
    {
        Vector3 vDelta = targetPosition - transform.position;
        Vector3 vTargetVelocity = Vector3.ClampMagnitude( toVel * vDelta, maxVel );

        Vector3 vVelocityError = vTargetVelocity - m_Body.velocity;
        return Vector3.ClampMagnitude( gain * vVelocityError, maxForce);
    }

	IEnumerator RigidbodyAttraction_Attract( Avatar avatar )
	{
		float startTime = Time.time;

		while(avatar && m_Body&& m_IsAttracting)
		{
			// Compares squared distances to avoid a square root; a radius of 15 becomes 225.
			float plSep2 = VectorUtils.DistanceSq( avatar.EyePosition, transform.position );
			if ( plSep2 < (m_OverlapRadius*m_OverlapRadius) )
			{
                Vector3 offset = VectorUtils.zero3;
                PlayerSession playerSession = avatar.Player;
                if ( playerSession)
                {
                    GameView gameView = playerSession.GetView();
                    if ( gameView )
                    {
                        // Rotates m_AttractOffset by the reference camera's rotation so the offset
                        // follows the view. Without a player session or view, the target is the
                        // eye itself.
                        offset = (gameView.CamManager.ReferenceCamera).gameObject.transform.rotation * m_AttractOffset;
                    }
                }

                Vector3 vTarget = avatar.EyePosition + offset;
                // With the target at the body's own height, the target velocity has no vertical
                // part. The vertical force therefore only opposes the body's vertical speed.
                vTarget.y = transform.position.y;

                m_Body.AddForce( CalcImpulse( vTarget, m_AttractVel, m_AttractMaxVel, m_AttractMaxForce, m_AttractGain ) );
				yield return YieldUtils.FixedUpdate;
			}
			else
			{
				yield return YieldUtils.Seconds( 0.4f, 0.6f );
			}
		}

		// Reached when the avatar or body is gone or the flag is cleared. Resetting the flag lets
		// a later state change start the coroutine again.
		m_IsAttracting = false;
	}

	public override void OnStateChange(Avatar avatar)
	{
		bool attracting = avatar.State.Check(AvatarStateFlag.Attracting);
		if (m_IsAttracting != attracting)
		{
			if (!attracting)
			{
				StopAllCoroutines();
				m_IsAttracting = false;
			}
			else	
			{
				m_IsAttracting = true;
				StartCoroutine( RigidbodyAttraction_Attract(avatar) );
			}
		}
	}

    void OnDrawGizmos ()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere (transform.position, m_OverlapRadius);
        Gizmos.DrawRay(transform.position, VectorUtils.up3);
    }
}
