using UnityEngine;
using Discord;

/// <summary>
/// Counts the bubbles sunk by a BubbleSink on the same object (OnBubbleSink) and gives them back
/// as pooled m_BubblePrefab bubbles, thrown out at m_EjectSpeed, on EjectAll.
/// </summary>
public class Stomach : MonoBehaviour
{
	public GameObject m_BubblePrefab;
	public float m_EjectSpeed = 5.0f;

	int m_Count;

	public int Count { get { return m_Count; } }

	void OnBubbleSink()
	{
		++m_Count;
	}

	public void EjectAll()
	{
		if (m_BubblePrefab != null)
		{
			for (int i = 0; i < m_Count; ++i)
			{
				GameObject go = ObjectPoolManager.Pop(m_BubblePrefab, transform.position, Quaternion.identity);
				go.GetComponent<Bubble>().RandomiseVelocity(m_EjectSpeed);
			}
		}
		m_Count = 0;
	}
}
