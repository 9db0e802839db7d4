using UnityEngine;
using System.Collections.Generic;
using Discord;

/// <summary>
/// Each node poses itself, builds a moving frame (position, velocity, angular velocity,
/// acceleration) and hands that frame to its child nodes, so pickups riding a node inherit the
/// motion of every ancestor.
/// </summary>
public class NodeAnimator : MusicSyncMonoBehaviour
{
	public bool m_ChildKeysInRootSpace = false;   // Whether to assume the local root is pinned and to ignore parent motion
	public bool m_UseRootKeys = false;            // Whether to utilise/respond to the local root being animated
	private Transform m_Root = null;

	#region Keyframed-Position List
	private List<AnimationKey> m_Keys = new List<AnimationKey>();           // Position of each node given relative to parent
	// KEEP SORTED - in KeyComparator order
	#endregion

	#region Root Keys
	protected List<NodeAnimator> m_Children = new List<NodeAnimator>();     // List of parent-relative child nodes
	protected MovingFrameInfo m_FrameInfo = new MovingFrameInfo();          // Record of movement as computed during animation pass
	public List<ModelAnimationKey> m_RootKeys = new List<ModelAnimationKey>();   // World position of each node at given time period
	// KEEP SORTED - in KeyComparator order
	#endregion

	#region BubbleData
	public bool m_RemoveRotation = true;                // Whether to remove rotation velocity from the local frame of reference
	public bool m_RemoveCentripetal = true;             // Whether to remove centripetal acceleration from fixed or rotating frames of reference
	#endregion

	#region Built-In Methods
	protected virtual void Start()
	{
		Init();
	}
	#endregion


	/// <summary>
	/// Only direct children are scanned; deeper nodes gather their own keys and children in their
	/// own Init.
	/// </summary>
	public void Init()
	{
		// Gather Child Nodes and Animation Keys
		for (int i=0;i<transform.childCount;++i)
		{
			var child = transform.GetChild(i);

			if (child.GetComponent<AnimationKey>() != null)
			{
				var key = child.GetComponent<AnimationKey>();

				// In root space a key is converted to a position relative to the AttractorSet root
				// with identity orientation; if no root is found the key is dropped.
				if (m_ChildKeysInRootSpace)
				{
					if (setRoot())
					{
						var newKey = new ModelAnimationKey();
						newKey.m_Time = key.m_Time;
						newKey.m_Orientation = Quaternion.identity;
						newKey.m_Position = m_Root.transform.worldToLocalMatrix.MultiplyPoint3x4(key.transform.position);
						// Any root-space key switches Animate over to AnimateRootKeys for this
						// node.
						m_UseRootKeys = true;

						m_RootKeys.Add(newKey);
					}
				}
				else
				{
					m_Keys.Add(key);
					// Parent-space keys are rewritten into the parent's local space so they can be
					// blended directly against this node's localPosition and localRotation.
					key.transform.localPosition = transform.parent.worldToLocalMatrix.MultiplyPoint3x4(key.transform.position);
					key.transform.localRotation = Quaternion.Inverse(transform.parent.rotation) * key.transform.rotation;
				}
			}
			if (child.GetComponent<NodeAnimator>() != null)
			{
				var nodeAnim = child.GetComponent<NodeAnimator>();
				m_Children.Add(nodeAnim);
			}
		}

		// Both lists must stay ordered by time, because the key search below stops at the first
		// key later than the target time.
		m_Keys.Sort(KeyComparer);
		m_RootKeys.Sort(ModelKeyComparer);
	}
	
	#region Comparators
	public int KeyComparer(AnimationKey x, AnimationKey y)
	{
		if (x.m_Time > y.m_Time)		return 1;
		else if (x.m_Time == y.m_Time)	return 0;
		else 							return -1;
	}

	public int ModelKeyComparer(ModelAnimationKey x, ModelAnimationKey y)
	{
		if (x.m_Time > y.m_Time)		return +1;
		else if (x.m_Time == y.m_Time)	return 0;
		else							return -1;
	}
	#endregion

	/// <summary>
	/// Key times are treated as a cycle of length 1: targetTime past the last key wraps to the
	/// first key, and before the first key wraps back from the last.
	/// </summary>
	public virtual void Animate(float targetTime, float targetTimeRateOfChange, MovingFrameInfo parentFrame, float scale)	// Node header, for use in hierarchy control and velocity passing
	{
		if (m_UseRootKeys)
		{
			// trigger daughter key animation
			AnimateRootKeys(targetTime, targetTimeRateOfChange, parentFrame, scale);
			return;
		}
		
		var vel = VectorUtils.zero3;
		var angVel = VectorUtils.zero3;

		// animate between two specific keys
		if (m_Keys.Count > 0)
		{
			int target = 0;
			// Finds the first key strictly later than targetTime; equal times fall to the next
			// key.
			for (; target < m_Keys.Count; ++target)
			{
				if (targetTime < m_Keys[target].m_Time)
					break;
			}

			float timeTarget = 0.0f;
			int timeRef = 0;
			float timeRefValue = 0.0f;


			// Past the last key the first key is used one cycle later. Example: keys at 0.2 and
			// 0.8, targetTime 0.9 blends 0.8 to 1.2, so blend is 0.25.
			if (target >= m_Keys.Count)
			{
				target = 0;

				timeRef = m_Keys.Count - 1;
				timeRefValue = m_Keys[timeRef].m_Time;
				timeTarget = m_Keys[target].m_Time + 1.0f; // animate additional time period to loop from end of cycle
			}
			else
			{
				timeTarget = m_Keys[target].m_Time;
				
				timeRef = target - 1;
				// Before the first key the last key is used one cycle earlier. Example: keys at
				// 0.2 and 0.8, targetTime 0.1 blends -0.2 to 0.2, so blend is 0.75.
				if (timeRef < 0)
				{
					timeRef = m_Keys.Count - 1;
					timeRefValue = m_Keys[timeRef].m_Time - 1.0f; // when reverse animating, treat blend index as slightly earlier than actually is the case, to account for looping from end of cycle
				}
				else
				{
					timeRefValue = m_Keys[timeRef].m_Time;
				}
			}

			// With one key, or two keys sharing a time, timeTarget equals timeRefValue only when
			// the wrap does not apply; a single key gives a span of exactly 1.
			float blend = (targetTime - timeRefValue) / (timeTarget - timeRefValue);

			transform.localPosition = Vector3.Lerp(m_Keys[timeRef].transform.localPosition, m_Keys[target].transform.localPosition, blend);
			transform.localRotation = Quaternion.Slerp(m_Keys[timeRef].transform.localRotation, m_Keys[target].transform.localRotation, blend);

			// calculate frame adjustments for pickups
			if (UnityEngine.Mathf.Abs(targetTimeRateOfChange) > 0.001f)
			{
				var deltaPos = m_Keys[target].transform.localPosition - m_Keys[timeRef].transform.localPosition;
				deltaPos *= targetTimeRateOfChange / (timeTarget - timeRefValue);
				deltaPos *= scale;

				vel = transform.parent.transform.rotation * deltaPos;


				var deltaAng = Quaternion.Inverse(m_Keys[timeRef].transform.localRotation) * m_Keys[target].transform.localRotation;
				Vector3 ang_axis;
				float ang_angle;
				deltaAng.ToAngleAxis(out ang_angle, out ang_axis);
				
				// wrap angle mod 360
				if (ang_angle > 180.0f)
				{
					ang_angle = 360.0f - ang_angle;
					ang_axis *= -1.0f;
				}
				ang_axis *= ang_angle * Mathf.Deg2Rad * targetTimeRateOfChange / (timeTarget - timeRefValue);

				angVel = transform.parent.transform.rotation * ang_axis;
			}
		}

		// Post-animation updates
		{
			m_FrameInfo.m_Position = transform.position;
			m_FrameInfo.m_Velocity = vel + parentFrame.m_Velocity;


			// Compute the velocity gained by this node due to the motion of the frame our parent is in
			//	velocity induced by parent's rotation
			var diff = m_FrameInfo.m_Position - parentFrame.m_Position;
			// A parent spinning at angular velocity w moves a point at offset r with velocity w x
			// r.
			m_FrameInfo.m_Velocity += Vector3.Cross(parentFrame.m_AngularVelocity, diff);
			

			m_FrameInfo.m_AngularVelocity = angVel + parentFrame.m_AngularVelocity;

			m_FrameInfo.m_Acceleration = parentFrame.m_Acceleration;

			// calculate centripetal acceleration, incorporate this into our frame information
			m_FrameInfo.m_Acceleration += Vector3.Cross(m_FrameInfo.m_Velocity, parentFrame.m_AngularVelocity);

			m_FrameInfo.m_RemoveRotation = m_RemoveRotation;
			m_FrameInfo.m_RemoveCentripetal = m_RemoveCentripetal;
		}

		// trigger daughter key animation
		for (int i = 0, cnt = m_Children.Count; i!=cnt; ++i)
		{
			m_Children[i].Animate(targetTime, targetTimeRateOfChange, m_FrameInfo, scale);
		}
	}

	/// <summary>
	/// Root-space variant: key positions are relative to the AttractorSet root, and children
	/// receive the same root frame rather than this node's frame.
	/// </summary>
	public void AnimateRootKeys(float targetTime, float targetTimeRateOfChange, MovingFrameInfo rootFrame, float scale)
	{
		if (!setRoot())
			return;


		var vel = VectorUtils.zero3;
		var angVel = VectorUtils.zero3;

		// animate between two specific keys
		if (m_RootKeys.Count > 0)
		{
			// determine which keys we are blending between
			int target = 0;
			for (; target < m_RootKeys.Count; ++target)
			{
				if (targetTime < m_RootKeys[target].m_Time)
					break;
			}
			
			// key time values
			float timeTarget = 0.0f;
			int timeRef = 0;
			float timeRefValue = 0.0f;
			
			
			if (target >= m_RootKeys.Count)
			{
				// if we reach the end animate additional time period to loop from end of cycle

				target = 0;
				
				timeRef = m_RootKeys.Count - 1;
				timeRefValue = m_RootKeys[timeRef].m_Time;
				timeTarget = m_RootKeys[target].m_Time + 1.0f; // animate additional time period to loop from end of cycle
			}
			else
			{
				timeTarget = m_RootKeys[target].m_Time;
				
				timeRef = target - 1;
				if (timeRef < 0)
				{
					timeRef = m_RootKeys.Count - 1;
					timeRefValue = m_RootKeys[timeRef].m_Time - 1.0f; // when reverse animating, treat blend index as slightly earlier than actually is the case, to account for looping from end of cycle
				}
				else
				{
					timeRefValue = m_RootKeys[timeRef].m_Time;
				}
			}
			
			// lerp between the values
			float blend = (targetTime - timeRefValue) / (timeTarget - timeRefValue);
			
			var localPos		= Vector3.Lerp(m_RootKeys[timeRef].m_Position, m_RootKeys[target].m_Position, blend);
			var localOrient		= Quaternion.Slerp(m_RootKeys[timeRef].m_Orientation, m_RootKeys[target].m_Orientation, blend);
			
			// apply translation to us, add rotation to child nodes
			transform.position = m_Root.localToWorldMatrix.MultiplyPoint(localPos);
			transform.rotation = m_Root.rotation * localOrient;
			
			
			// calculate frame adjustments for pickups
			if (UnityEngine.Mathf.Abs(targetTimeRateOfChange) > 0.001f)
			{
				var deltaPos = m_RootKeys[target].m_Position - m_RootKeys[timeRef].m_Position;
				deltaPos *= targetTimeRateOfChange / (timeTarget - timeRefValue);
				deltaPos *= scale;
				
				vel = m_Root.rotation * deltaPos;
				
				
				var deltaAng = Quaternion.Inverse(m_RootKeys[timeRef].m_Orientation) * m_RootKeys[target].m_Orientation;
				Vector3 ang_axis;
				float ang_angle;
				deltaAng.ToAngleAxis(out ang_angle, out ang_axis);
				
				// wrap angle mod 360
				if (ang_angle > 180.0f)
				{
					ang_angle = 360.0f - ang_angle;
					ang_axis *= -1.0f;
				}
				ang_axis *= ang_angle * Mathf.Deg2Rad * targetTimeRateOfChange / (timeTarget - timeRefValue);
				
				angVel = m_Root.rotation * ang_axis;
			}
		}
		
		// Post-animation updates
		{
			m_FrameInfo.m_Position = transform.position;
			m_FrameInfo.m_Velocity = vel + rootFrame.m_Velocity;
			
			// Compute the velocity gained by this node due to the motion of the frame our parent is in
			//	velocity induced by parent's rotation
			var diff = m_FrameInfo.m_Position - rootFrame.m_Position;
			m_FrameInfo.m_Velocity += Vector3.Cross(rootFrame.m_AngularVelocity, diff);
			
			
			m_FrameInfo.m_AngularVelocity = angVel + rootFrame.m_AngularVelocity;
			
			m_FrameInfo.m_Acceleration = rootFrame.m_Acceleration;
			
			// calculate centripetal acceleration, incorporate this into our frame information
			m_FrameInfo.m_Acceleration += Vector3.Cross(m_FrameInfo.m_Velocity, rootFrame.m_AngularVelocity);
		}
		
		// trigger daughter key animation
		foreach (var child in m_Children)
		{
			// Children always take the root-key path, whatever their own m_UseRootKeys setting is.
			child.AnimateRootKeys(targetTime, targetTimeRateOfChange, rootFrame, scale);
		}
	}

	/// <summary>
	/// Caches the nearest AttractorSet above this node; returns false and leaves the root unset
	/// when there is none.
	/// </summary>
	private bool setRoot()
	{
		if (m_Root != null)
			return true;

		var parent = GetComponentInParent<AttractorSet>();
		if (parent != null)
		{
			m_Root = parent.transform;
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Copies every field of the last computed frame into the caller's frame.
	/// </summary>
	public void CopyFrameInfo(ref MovingFrameInfo dest)
	{
		dest.m_Position = m_FrameInfo.m_Position;
		dest.m_Velocity = m_FrameInfo.m_Velocity;
		dest.m_Acceleration = m_FrameInfo.m_Acceleration;
		dest.m_AngularVelocity = m_FrameInfo.m_AngularVelocity;
		dest.m_RemoveCentripetal = m_FrameInfo.m_RemoveCentripetal;
		dest.m_RemoveRotation = m_FrameInfo.m_RemoveRotation;
	}
	
	void OnDrawGizmos()
	{
		var collider = GetComponent<BoxCollider>();
		
		Gizmos.color = Color.red;
		
		if (collider)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(collider.center, collider.size);
		}
		else
		{
			Gizmos.DrawSphere(transform.position, 0.1f);
		}
		
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawLine(transform.position, transform.position + m_FrameInfo.m_Velocity);
		Gizmos.color = Color.green;
		Gizmos.DrawLine(transform.position, transform.position + m_FrameInfo.m_AngularVelocity);
	}
}
