/*
 * Sets the chase state's speed each frame from a curve keyed by that state's Age, going from 5 at
 * 0 to 15 at 120.
 */
using UnityEngine;
using Discord;

public class AIExtSpeedUpOverTime : ExtendedMonoBehaviour
{
	AIStateChaseAndEatBubbles m_ChaseState;

	public AnimationCurve m_SpeedOverChaseTime = new AnimationCurve(new Keyframe(0, 5f), new Keyframe(120, 15f));

	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			ConnectReference<AIStateChaseAndEatBubbles>(ref m_ChaseState);
		}
	}

	void Update()
	{
		if (m_ChaseState && m_ChaseState.enabled)
		{
			float speed = m_SpeedOverChaseTime.Evaluate(m_ChaseState.Age);

			m_ChaseState.m_Speed = speed;
		}
	}
}
