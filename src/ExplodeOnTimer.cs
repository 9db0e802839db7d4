using UnityEngine;

/// <summary>
/// Blows the bubbles away from this object with m_Strength and destroys it, m_Delay seconds after
/// it is enabled or at once on Explode.
/// </summary>
public class ExplodeOnTimer : MonoBehaviour
{
	public float m_Delay = 5.0f;
	public float m_Strength = 10.0f;

	float m_Timer;

	void OnEnable()
	{
		m_Timer = m_Delay;
	}

	void Update()
	{
		m_Timer -= Time.deltaTime;
		if (m_Timer <= 0.0f)
		{
			Explode();
		}
	}

	public void Explode()
	{
		BubbleManager.Explode(transform.position, m_Strength);
		enabled = false;
		Destroy(gameObject);
	}
}
