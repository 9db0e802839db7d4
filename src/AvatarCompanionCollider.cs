/*
 * Places m_Target along the m_MaxOffset direction from the avatar's predicted eye position, pulled
 * back by a sphere cast so it stops near the first obstacle. m_YieldTime chooses when the update
 * runs: in FixedUpdate, in LateUpdate, or from a coroutine that waits for the next frame or for
 * the end of the frame. With None, the target moves only in the initial call from Start.
 */
using UnityEngine;
using Discord;
using System.Collections;

public class AvatarCompanionCollider : MonoBehaviour
{
	public enum YieldTime {
		FixedUpdate,
		Update,
		LateUpdate,
		EndOfFrame,
		None,
	}
	
	private Avatar m_Avatar;
	
	public YieldTime  m_YieldTime;
	public Vector3  m_MaxOffset = VectorUtils.up3;
	
	public Transform  m_Target;
	
	public float  m_InsideTolerance = 0.1f;
	
	public float  m_CastRadius = 0.2f;
	public LayerMask  m_RaycastLayer;
	
	
	private void  Start()
	{
		if (BootLoader.Booted)
		{
			m_Avatar = GetComponentInParent<Avatar>();
			
			UpdatePosition();
			
			StartCoroutine(FrameUpdate());
		}
	}
	
	private void  FixedUpdate()
	{
		if (m_YieldTime == YieldTime.FixedUpdate)
			UpdatePosition();
	}
	
	private void  LateUpdate()
	{
		if (m_YieldTime == YieldTime.LateUpdate)
			UpdatePosition();
	}
	
	private IEnumerator  FrameUpdate()
	{
		while (true)
		{
			switch (m_YieldTime)
			{
				case YieldTime.EndOfFrame :
					yield return YieldUtils.EndOfFrame;
					UpdatePosition();
					break;
				
				case YieldTime.Update :
					yield return null;
					UpdatePosition();
					break;
				
				// Other modes idle here, which keeps the coroutine alive so that a runtime switch
				// to Update or EndOfFrame takes effect.
				default :
					yield return null;
					break;
			}
		}
	}
	
	private void  UpdatePosition()
	{
		if (m_Avatar != null)
		{
			// The centre is projected one fixed step ahead using the body's velocity.
			Vector3  center  = m_Avatar.EyePosition + m_Avatar.Body.velocity * Time.fixedDeltaTime;

			// The cast starts at the eye centre, so it adds the eye radius and subtracts the cast
			// radius: offset length 1, eye radius 0.5 and cast radius 0.2 give 1.3.
			float    length  = m_MaxOffset.magnitude + m_Avatar.EyeRadius - m_CastRadius;
	
			RaycastHit  hit;
			
			Vector3  direction = m_MaxOffset.normalized;
			
			float  distance = length;
			
			if (PhysicsUtils.SpherecastClosestNonAlloc(center, m_CastRadius, direction, length, m_RaycastLayer, QueryTriggerInteraction.Ignore, out hit))
			{
				distance = hit.distance;
				// On a hit, the target may sit m_InsideTolerance past the contact point, but never
				// beyond the full cast length.
				distance += m_InsideTolerance;
				distance = Mathf.Min(length, distance);
			}
			
			m_Target.position = center + direction * distance;
		}
	}
	
}
