using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gobbler AI state that heads for the nearest free bubble (eaten by a BubbleSink on the gobbler),
/// or for the player when there is none. Age is the time in seconds since it was enabled.
/// </summary>
public class AIStateChaseAndEatBubbles : AIStateChasePlayer
{
	float m_EnableTime;

	public float Age { get { return Time.time - m_EnableTime; } }

	void OnEnable()
	{
		m_EnableTime = Time.time;
	}

	protected override bool GetTarget(out Vector3 target)
	{
		List<BubbleInstance> bubbles = BubbleManager.Bubbles;
		float bestDistanceSq = float.MaxValue;
		target = transform.position;
		if (bubbles != null)
		{
			for (int i = 0, count = bubbles.Count; i < count; ++i)
			{
				Bubble bubble = bubbles[i].m_Bubble;
				if (bubble != null && !bubble.m_Owned)
				{
					float distanceSq = (bubble.transform.position - transform.position).sqrMagnitude;
					if (distanceSq < bestDistanceSq)
					{
						bestDistanceSq = distanceSq;
						target = bubble.transform.position;
					}
				}
			}
		}
		return bestDistanceSq < float.MaxValue || base.GetTarget(out target);
	}
}
