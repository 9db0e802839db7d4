/*
 * Turns all child renderers off or on by distance to the nearest player, polling from a coroutine
 * at random intervals. The renderer list and the player are looked up once and kept while
 * non-null.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class RendererLOD : MonoBehaviour {

	public float m_LODStart = 30f;
	public float m_LODRange = 20f;

	Renderer[] m_Renderer;
	PlayerSession m_Player;


	/// <summary>
	/// The loop starts only once BootLoader.Booted is set; stopping first keeps a re-enable from
	/// running two loops.
	/// </summary>
	void OnEnable()
	{
		if (BootLoader.Booted) {

			StopAllCoroutines ();
			StartCoroutine (CheckLOD ());
		}
	}
	
	void OnDisable()
	{
		StopAllCoroutines ();
	}

	IEnumerator CheckLOD()
	{
		bool running = true;
		float waitTime = (Random.value + 0.5f) * 3f;

		while (running)
		{
			if (waitTime > 0)
			{
				yield return YieldUtils.Seconds (waitTime);
			}
			else
			{
				yield return null;
			}

			if (m_Renderer == null)
			{
				m_Renderer = GetComponentsInChildren<Renderer>();
			}
			if(m_Player == null)
			{
				m_Player = PlayerSessionManager.GetNearestPlayer (this.transform.position);
			}

			if(m_Player && m_Renderer != null)
			{
				float squaredDistance = (m_Player.Position - this.transform.position).sqrMagnitude;


				// With the defaults 30 and 20, renderers hide beyond 50 units and show within 30;
				// between the two nothing changes and the previous wait is reused.
				float hideDistanceSquared = (m_LODStart + m_LODRange) * (m_LODStart + m_LODRange);
				float showDistanceSquared = m_LODStart * m_LODStart;

				if(squaredDistance > hideDistanceSquared)
				{
					for (int i = 0, count = m_Renderer.Length; i < count; ++i)
					{
						m_Renderer[i].enabled = false;
					}
					// Hidden objects recheck every 1.5 to 4.5 seconds, visible ones every 0.2 to
					// 0.6 seconds.
					waitTime = (Random.value + 0.5f) * 3f;
				}
				else if(squaredDistance <= showDistanceSquared)
				{
					for (int i = 0, count = m_Renderer.Length; i < count; ++i)
					{
						m_Renderer[i].enabled = true;
					}
					waitTime = (Random.value + 0.5f) * 0.4f;
				}
			}
			else
			{
				yield return null;
			}
		}

	}
}
