/*
 * Moves a node toward a followed transform, which defaults to its parent, and stops a box-depth
 * short of it. The node can also fall under gravity and land on terrain while the owning avatar is
 * grounded or hanging, and it always turns to face the target. Animate replaces the base class's
 * key interpolation with one simulation step, then hands the resulting frame info (position plus
 * finite-difference velocity and acceleration) to the child nodes. On enable, the topmost follower
 * can spread the followers of each genus along a line from the avatar toward remembered attractor
 * positions. A pending override position is used for one step only.
 */
using UnityEngine;
using Discord;
using System.Collections.Generic;

public class NodeFollower : NodeAnimator
{
	private BoxCollider			m_BoxCollider;
	private LayerMask			m_TerrainMask;

	private Vector3				m_GravityVelocity;

	private Avatar				m_Avatar;
	private bool				m_OverrideActive;
	private Vector3				m_OverridePosition = Vector3.zero;
	

	public Transform			m_NodeToFollow;
	public float				m_FollowSpeed = 15.0f;
	public bool					m_InitialiseUsingPreviousAttractors = true;
	public bool					m_UseGravity = true;
	public float				m_GravityDamping = 0.95f;
	
	
	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			m_FrameInfo.m_Position = transform.position;
			
			m_BoxCollider = GetComponent<BoxCollider>();
			// Ground raycasts hit only the Terrain and Sand layers.
			m_TerrainMask = (LayerMask)((1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Sand")));
			m_Avatar = GetComponentInParent<Avatar>();
			
			if (m_NodeToFollow == null)
				m_NodeToFollow = transform.parent;
			
			
			if (m_InitialiseUsingPreviousAttractors)
			{
				RestorePreviousAttractors();
			}
		}
	}

	/// <summary>
	/// Builds an axis-aligned box around the remembered positions and picks the corner farther from
	/// where the avatar will be one second ahead (position plus velocity). It then spaces the
	/// followers of this genus evenly from the avatar's current position to that corner. For
	/// example, three matches sit at fractions 0, 0.5 and 1, and a single match is placed at the
	/// corner.
	/// </summary>
	void RestorePreviousAttractors(int genus)
	{
		var attractors = m_Avatar.m_PreviousAttractors[genus];

		// find centre of group..
		int attractorCount = attractors.Count;
		if (attractorCount > 0)
		{
			var minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < attractorCount; ++i)
			{
				var pos = attractors[i];
				
				for (int axis=0;axis<3;++axis)
				{
					minPos[axis] = Mathf.Min(minPos[axis], pos[axis]);
					maxPos[axis] = Mathf.Max(maxPos[axis], pos[axis]);
				}
			}


			var avatarPos = m_Avatar.Body.position + m_Avatar.Body.velocity;
			// After this swap minPos holds the farther corner, and maxPos is reused for the
			// avatar's own position.
			if (VectorUtils.DistanceSq(avatarPos, minPos) < VectorUtils.DistanceSq(avatarPos, maxPos))
				minPos = maxPos;
			maxPos = m_Avatar.Body.position;

			// iterate all node followers
			var nodeFollowers = GetComponentsInChildren<NodeFollower>();
			attractorCount = nodeFollowers.Length;

			// The pooled list is cleared before it is released, so the next user gets it empty.
			var nodeFollowerIndexes = TempObjects.Get<List<int>>();

			for (int i = 0; i < attractorCount; ++i)
			{
				BubbleAttractor attr = nodeFollowers[i].GetComponent<BubbleAttractor>();

				if (attr && attr.m_Genus == genus)
				{
					nodeFollowerIndexes.Add(i);
				}
			}

			attractorCount = nodeFollowerIndexes.Count;
			for (int i = 0; i < attractorCount; ++i)
			{
				var node = nodeFollowers[nodeFollowerIndexes[i]];

				if (attractorCount > 1)
				{
					node.m_FrameInfo.m_Position = Vector3.Lerp(maxPos, minPos, (float)i / (float)(attractorCount - 1));
				}
				else
				{
					node.m_FrameInfo.m_Position = minPos;
				}

				node.transform.position = node.m_FrameInfo.m_Position;
			}

			nodeFollowerIndexes.Clear();
			TempObjects.Release(nodeFollowerIndexes);
		}
	}

	void RestorePreviousAttractors()
	{
		// Followers nested under another follower return here, because the top one already places
		// every follower below it through GetComponentsInChildren.
		if (transform.parent != null && transform.parent.GetComponent<NodeFollower>() != null)
			return;
		
		if (m_Avatar != null)
		{
			foreach (int genus in m_Avatar.m_PreviousAttractors.Keys)
			{
				RestorePreviousAttractors(genus);
			}
		}
	}
	
	/// <summary>
	/// Positions come from the follow simulation rather than keys, stepped by the frame's delta
	/// time (the fixed step under FixedAnimator); targetTimeRateOfChange is only passed on.
	/// </summary>
	public override void Animate(float targetTime, float targetTimeRateOfChange, MovingFrameInfo parentFrame, float scale)
	{
		FixedAnimate(Time.deltaTime);

		// trigger daughterAnimationNodes
		for (int i = 0, cnt = m_Children.Count; i!=cnt; ++i)
		{
			m_Children[i].Animate(targetTime, targetTimeRateOfChange, m_FrameInfo, scale);
		}
	}
	
	public void OverridePosition(Vector3 newPos)
	{
		m_OverrideActive = true;
		m_OverridePosition = newPos;
	}

	public void HardOverridePosition(Vector3 newPos)
	{
		m_OverrideActive = true;
		m_OverridePosition = newPos;
		
		transform.position = newPos;
		m_FrameInfo.m_Position = newPos;
		m_FrameInfo.m_Velocity = VectorUtils.zero3;
		m_FrameInfo.m_Acceleration = VectorUtils.zero3;
	}
	
	void FixedAnimate(float deltaTime)
	{
		if (m_Avatar == null)
			return;

		var oldPosition = m_FrameInfo.m_Position;
		var newPosition = oldPosition;
		
		// The override is consumed by this step, so OverridePosition must be called again every
		// step to keep holding the node.
		if (m_OverrideActive)
		{
			newPosition = m_OverridePosition;
			m_OverrideActive = false;
		}
		else
		{
			var diff = m_NodeToFollow.position - newPosition;
			var diffDirN = VectorUtils.SafeNormalize(diff);
			var distance = diff.magnitude;

			// Size of box (in local space)
			var size = m_BoxCollider.size.z * transform.lossyScale.z;

			// Distance between centre of box (newPos) and camera
			var distFromTarget = Mathf.Max(distance - size, 0.0f);
			
			// Calculate a position that is xDist from the target, and is inline with the current position of the camera
			var targetPos = diffDirN * distFromTarget + newPosition;

			// A gap over 5 units is jumped in one step. Setting oldPosition to the new position
			// makes this step's velocity zero instead of a spike.
			if (Vector3.Distance(newPosition, targetPos) > 5.0f)
			{
				newPosition = targetPos;
				oldPosition = newPosition;
				m_GravityVelocity = VectorUtils.zero3;
			}
			else
			{
				// The lerp factor is the share of the gap closed this step, for example 0.02 s ×
				// 15 = 0.3. The clamp keeps it at or below 1 on long frames.
				newPosition = Vector3.Lerp(newPosition, targetPos, Mathf.Clamp01(deltaTime * m_FollowSpeed));
			}



			// gravity implementation
			if (m_UseGravity && m_Avatar.State.Check(AvatarStateFlag.OnGround | AvatarStateFlag.Hanging))
			{
				// calculate capsule radius
				
				var localSize = Vector3.Scale(m_BoxCollider.size, transform.lossyScale);
				var height = localSize.y;
				// The capsule radius is half of the box's world-scaled height.
				float radius = height * 0.5f;
				
				// calculate capsule top and bottom points
				
				var capsuleTopPos = newPosition + VectorUtils.up3 * radius;
				
				// Gravity speed builds up in m_GravityVelocity from step to step.
				var newVel = m_GravityVelocity + Physics.gravity * deltaTime;

				// in hanging mode allow some weird in-plane velocity
				if (m_Avatar.State.Check(AvatarStateFlag.Hanging))
				{
					// apply damping while hanging
					if (distance > 0.1f)
					{
						// Within 0.1 of the target none of this runs, so gravity speed is kept and
						// no displacement is added.
						newVel *= m_GravityDamping;
						// Removes the part of the velocity along the line to the target, so the
						// node swings sideways instead of moving toward or away from it.
						newVel = VectorUtils.ProjectOntoPlane(newVel, diffDirN);
						newPosition += newVel * deltaTime;

						m_GravityVelocity = newVel;
					}
				}
				else
				{
					// rectify collider if grounded at this point
					var predictPos = newPosition + (newVel * deltaTime);
					var shadowPos = predictPos + VectorUtils.down3 * radius;
					float deltaY = (capsuleTopPos.y - shadowPos.y);
					RaycastHit hit;
					// The ray runs from the capsule top down to the predicted bottom point, so it
					// covers the full height plus this step's fall.
					if (PhysicsUtils.RaycastNonAlloc(capsuleTopPos, VectorUtils.down3, out hit, deltaY, m_TerrainMask, QueryTriggerInteraction.Ignore))
					{
						m_GravityVelocity = VectorUtils.zero3;

						// On a hit the node rests one radius above the ground and loses its fall
						// speed.
						newPosition = hit.point + VectorUtils.up3 * radius;
					}
					else
					{
						m_GravityVelocity = newVel;

						newPosition = predictPos;
					}
				}
			}
			else
			{
				// Cleared so that gravity starts from rest when it applies again.
				m_GravityVelocity = VectorUtils.zero3;
			}
		}
		
		
		// The facing is worked out from the final position, after any snap or fall.
		var rotateDiff = m_NodeToFollow.position - newPosition;
		var rotateDiffN = VectorUtils.SafeNormalize(rotateDiff);
		
		// set the position and rotation
		transform.rotation = VectorUtils.SafeLookRotation(rotateDiffN);
		transform.position = newPosition;
		
		
		// set frame info
		var vel = (newPosition - oldPosition) / deltaTime;
		
		m_FrameInfo.m_RemoveRotation = m_RemoveRotation;
		m_FrameInfo.m_RemoveCentripetal = m_RemoveCentripetal;
		// Must run before m_Velocity is overwritten, because it needs the previous step's
		// velocity.
		m_FrameInfo.m_Acceleration = (vel - m_FrameInfo.m_Velocity) / deltaTime;
		m_FrameInfo.m_Velocity = vel;
		m_FrameInfo.m_Position = newPosition;
	}
}
