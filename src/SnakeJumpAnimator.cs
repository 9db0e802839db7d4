/*
 * Stretches a chain of child NodeFollower nodes along a straight line from the avatar's body to a
 * ground point, then pulls that ground end back toward the body. TriggerStretch can push an
 * attractor set onto the avatar's active TransformDefinition. It then places each node at its
 * fixed fraction of the body-to-ground line and enters Stretch. FixedUpdate re-places the nodes
 * every physics step and switches to Snap when the line grows past m_MaxStretchLength or
 * TriggerSnap is called. Finish pops the pushed set and returns to Inactive, either once the snap
 * arrives or when the component is disabled.
 */
using UnityEngine;

public class SnakeJumpAnimator : MonoBehaviour
{
	public GameObject m_AttractorSetToUse;

	public float m_SnapVelocity = 10f;

	public float m_MaxStretchLength = 10f;

	public bool m_DebugEnable = true;

	public bool m_DebugPauseOnTrigger;

	private Vector3 m_Base = Vector3.zero;

	private NodeFollower[] m_Nodes;

	private float[] m_NodesFraction;

	private Avatar m_Avatar;

	private SnakeJumpAnimator.State m_State;

	private enum State
	{
		Inactive,
		Stretch,
		Snap
	}

	private void OnDisable()
	{
		Finish();
	}

	public void TriggerStretch(Vector3 groundPos)
	{
		// When m_DebugEnable is false the trigger is ignored entirely, so the animator stays
		// Inactive and pushes nothing.
		if (!m_DebugEnable)
		{
			return;
		}
		if (m_DebugPauseOnTrigger)
		{
			Debug.Break();
		}
		// A stretch or snap already running ignores new triggers, so the attractor set is not
		// pushed a second time.
		if (m_State != SnakeJumpAnimator.State.Inactive)
		{
			return;
		}
		m_Avatar = base.GetComponentInParent<Avatar>();
		TransformDefinition activeTransform = m_Avatar.ActiveTransform;
		if (activeTransform && m_AttractorSetToUse)
		{
			foreach (int key in m_Avatar.m_PreviousAttractors.Keys)
			{
				m_Avatar.m_PreviousAttractors[key].Clear();
			}
			// A failed push returns before any node moves, leaving the state Inactive so Finish
			// will not try to pop.
			if (!activeTransform.PushAttractorSet(m_AttractorSetToUse))
			{
				return;
			}
		}
		m_Nodes = base.GetComponentsInChildren<NodeFollower>();
		if (m_Avatar != null && m_Nodes.Length > 0)
		{
			m_NodesFraction = new float[m_Nodes.Length];
			Vector3 bodyPosition = m_Avatar.GetPosition();
			m_State = SnakeJumpAnimator.State.Stretch;
			m_Base = groundPos;
			// The 0.0001 floor keeps the divisor nonzero for a single node, whose fraction becomes
			// 0/0.0001 = 0, placing it on the body. With 5 nodes the fractions end as 0, 0.25,
			// 0.5, 0.75 and 1.
			float lastIndex = 0.0001f;
			for (int i = 0; i < m_Nodes.Length; i++)
			{
				m_NodesFraction[i] = (float)i;
				lastIndex = Mathf.Max(lastIndex, (float)i);
			}
			Vector3 endOffset = groundPos - bodyPosition;
			for (int j = 0; j < m_Nodes.Length; j++)
			{
				m_NodesFraction[j] /= lastIndex;
				Vector3 nodePosition = this.GetPosition(bodyPosition, endOffset, j);
				// The first placement uses HardOverridePosition, while later steps in FixedUpdate
				// use OverridePosition.
				m_Nodes[j].HardOverridePosition(nodePosition);
			}
		}
		else if (activeTransform && m_AttractorSetToUse)
		{
			// Nothing to stretch: the state stays Inactive, so the pushed set is popped here.
			activeTransform.PopAttractorSet(m_AttractorSetToUse);
		}
	}

	public void TriggerSnap()
	{
		if (m_State == SnakeJumpAnimator.State.Stretch)
		{
			m_State = SnakeJumpAnimator.State.Snap;
		}
	}

	private void FixedUpdate()
	{
		if (m_State != SnakeJumpAnimator.State.Inactive)
		{
			Vector3 bodyPosition = m_Avatar.GetPosition();
			// m_Base is the far end of the line; the offset is recomputed each step so the chain
			// follows the body as it moves.
			Vector3 endOffset = m_Base - bodyPosition;
			for (int i = 0; i < m_Nodes.Length; i++)
			{
				if (m_Nodes[i] != null)
				{
					Vector3 nodePosition = this.GetPosition(bodyPosition, endOffset, i);
					m_Nodes[i].OverridePosition(nodePosition);
				}
				else
				{
					Debug.Log("Error - jump animator has null nodes");
				}
			}
			// With the default limit of 10, the snap starts on the first step where the body is
			// more than 10 units from m_Base.
			if (m_State == SnakeJumpAnimator.State.Stretch && endOffset.magnitude > m_MaxStretchLength)
			{
				this.TriggerSnap();
			}
			if (m_State == SnakeJumpAnimator.State.Snap)
			{
				Vector3 toBody = bodyPosition - m_Base;
				// The base moves toward the body by at most m_SnapVelocity times the step, for
				// example 10 × 0.02 = 0.2 units. Once the remaining gap is no larger than that
				// step, Finish ends the animation instead.
				float maxStep = m_SnapVelocity * Time.fixedDeltaTime;
				if (toBody.magnitude > maxStep)
				{
					toBody *= maxStep / toBody.magnitude;
					m_Base += toBody;
				}
				else
				{
					this.Finish();
				}
			}
		}
	}

	private void Finish()
	{
		if (m_State != SnakeJumpAnimator.State.Inactive)
		{
			TransformDefinition activeTransform = m_Avatar.ActiveTransform;
			if (activeTransform && m_AttractorSetToUse)
			{
				activeTransform.PopAttractorSet(m_AttractorSetToUse);
			}
			m_State = SnakeJumpAnimator.State.Inactive;
		}
	}

	private Vector3 GetPosition(Vector3 startPos, Vector3 endOffset, int i)
	{
		// Fraction 0 gives the body position and fraction 1 gives startPos plus endOffset, which
		// is m_Base.
		return startPos + endOffset * m_NodesFraction[i];
	}
}
