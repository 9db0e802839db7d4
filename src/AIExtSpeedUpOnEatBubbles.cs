/*
 * Sets the chase state's speed each frame from two curves. One is keyed by how many bubbles have
 * been eaten, the other by the time since the last bubble. OnBubbleSink counts each bubble and
 * restarts that timer.
 */
using UnityEngine;
using Discord;

public class AIExtSpeedUpOnEatBubbles : ExtendedMonoBehaviour
{

	AIStateChasePlayer m_ChaseState;

	int m_BubblesEaten = 0;

	float m_TimeSinceBubble = 0f;

	public AnimationCurve m_SpeedByBubblesEaten = new AnimationCurve(new Keyframe(0, 5f), new Keyframe(120, 15f));
	public AnimationCurve m_PostEatBoostOverTime = new AnimationCurve(new Keyframe(0, +4f), new Keyframe(1, 0f));


	void OnBubbleSink()
	{
		++m_BubblesEaten;
		m_TimeSinceBubble = 0;
	}

	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			ConnectReference<AIStateChasePlayer>(ref m_ChaseState);
		}
	}

	void Update()
	{
		if (m_ChaseState && m_ChaseState.enabled)
		{
			float speed = m_SpeedByBubblesEaten.Evaluate(m_BubblesEaten);
			float boost = m_PostEatBoostOverTime.Evaluate(m_TimeSinceBubble);

			// With the defaults, no bubbles eaten and one just eaten gives 5 + 4 = 9. The boost
			// falls to 0 once a second has passed.
			m_ChaseState.m_Speed = speed + boost;

			// The timer only advances while the chase state is enabled.
			m_TimeSinceBubble += Time.deltaTime;
		}
	}

}
