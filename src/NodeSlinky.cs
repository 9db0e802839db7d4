/*
 * A node positioned from outside through WorldPosition instead of by keys. Each Animate puts the
 * transform at the stored position, derives velocity from how far it moved, and passes the frame
 * info on to the children. SetAbsorbing switches the sibling BubbleAttractor between absorb
 * settings and the settings it had at Start.
 */
using UnityEngine;
using Discord;

public class NodeSlinky : NodeAnimator
{
	private bool				m_IsAbsorbing;
	private BubbleAttractor		m_Attractor;
	private Vector3				m_WorldPosition = VectorUtils.zero3;

	public float				m_AbsorbForce = 20.0f;
	public float				m_AbsorbDistLimit = 5.0f;
	public float				m_AbsorbDistMaxLimit = 1000.0f;

	private float				m_DefaultForce = 20.0f;
	private float				m_DefaultDistLimit = 5.0f;
	private float				m_DefaultDistMaxLimit = 1000.0f;
	
	
	protected override void Start()
	{
		base.Start();

		m_WorldPosition = transform.position;

		// Seeds the previous position, so the first velocity is measured from the real start point
		// and not from the origin.
		m_FrameInfo.m_Position = transform.position;

		m_IsAbsorbing = false;
		m_Attractor = GetComponent<BubbleAttractor>();
		if (m_Attractor)
		{
			// The attractor's own settings become the restore values; the field initialisers apply
			// only when there is no attractor.
			m_DefaultForce = m_Attractor.m_ForceConstant;
			m_DefaultDistLimit = m_Attractor.m_DistanceLimit;
			m_DefaultDistMaxLimit = m_Attractor.m_DistanceMaxLimit;
		}
	}

	public void SetAbsorbing(bool absorb)
	{
		// A repeated call with the same value changes nothing.
		if (m_IsAbsorbing != absorb)
		{
			m_IsAbsorbing = absorb;

			if (m_Attractor)
			{
				if (absorb)
				{
					m_Attractor.m_ForceConstant = m_AbsorbForce;
					m_Attractor.m_DistanceLimit = m_AbsorbDistLimit;
					m_Attractor.m_DistanceMaxLimit = m_AbsorbDistMaxLimit;
				}
				else
				{
					m_Attractor.m_ForceConstant = m_DefaultForce;
					m_Attractor.m_DistanceLimit = m_DefaultDistLimit;
					m_Attractor.m_DistanceMaxLimit = m_DefaultDistMaxLimit;
				}
			}
		}
	}

	public Vector3 WorldPosition
	{
		get
		{
			return m_WorldPosition;
		}
		set
		{
			m_WorldPosition = value;
			transform.position = m_WorldPosition;
		}
	}

	

	public override void Animate(float targetTime, float targetTimeRateOfChange, MovingFrameInfo parentFrame, float scale)
	{
		FixedAnimate(Time.deltaTime);
		
		// trigger daughterAnimationNodes
		for (int i = 0, cnt = m_Children.Count; i!=cnt; ++i)
		{
			m_Children[i].Animate(targetTime, targetTimeRateOfChange, m_FrameInfo, scale);
		}
	}
	

	void FixedAnimate(float deltaTime)
	{
		transform.position = m_WorldPosition;
		// Only velocity and position are refreshed here; acceleration and angular velocity keep
		// whatever they held before.
		m_FrameInfo.m_Velocity = (transform.position - m_FrameInfo.m_Position) / deltaTime;
		m_FrameInfo.m_Position = transform.position;
	}
}
