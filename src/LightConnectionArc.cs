/*
 * Draws an effect from this light to another lit light of the same counter while this light is on
 * and the nearest player is within 30 units. It picks a random other lit light, builds a Hermite
 * spline between the two transforms and moves the effect object along it over 3.2 seconds. The
 * effect is hidden after a grace period. When the screen is fully covered or no player is near, it
 * waits 2.5 to 7.5 seconds between checks.
 */
using Discord;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightConnectionArc : ExtendedMonoBehaviour
{
	public LayerMask m_TestMask = default(LayerMask);
	public Collider m_Ignore = null;
	public LightActivator m_Light = null;
	public GameObject m_EffectPrefab = null;
	public float m_EffectEndGracePeriod = 2.0f;

	private List<Vector3> m_Points = new List<Vector3>();
	private Vector3[] m_Spline = null;
	private Vector3 m_RandOffset = VectorUtils.zero3;
	private GameObject m_EffectObject = null;

	private void OnEnable()
	{
		if (BootLoader.Booted)
		{
			StartCoroutine(LightConnectionArc_OccasionalUpdate());
		}
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Returns the collider farthest by squared distance; a count of 0 gives null, and ties keep
	/// the earliest.
	/// </summary>
	private Collider GetFurthest(Collider[] cols, int count)
	{
		if (count <= 0)
		{
			return null;
		}
		if (count == 1)
		{
			return cols[0];
		}

		float highscore = 0.0f;
		int index = 0;
		for (int i = 0; i < count; ++i)
		{
			float score = (cols[i].transform.position - transform.position).sqrMagnitude;
			if (score > highscore)
			{
				highscore = score;
				index = i;
			}
		}
		return cols[index];
	}

	/// <summary>
	/// Uniform pick, since integer Random.Range excludes the upper bound; the list must not be
	/// empty.
	/// </summary>
	private LightActivator SelectRandom(List<LightActivator> lights)
	{
		int count = lights.Count;
		if (count > 1)
		{
			int index = Random.Range(0, count);
			return lights[index];
		}
		else
		{
			return lights[0];
		}
	}

	/// <summary>
	/// Builds six points: 1 and 4 are the endpoints and 0 and 5 are tangent guides. Points 2 and 3
	/// are raised along each transform's up by 0.4 of the length plus a quarter of the random
	/// offset projected perpendicular to the line, all scaled by ratio² + 0.1 (1.1 at ratio 1),
	/// then pulled 30% toward each other.
	/// </summary>
	private void GenerateControlPoints(Transform start, Transform end, float ratio)
	{
		if(m_Spline == null || m_Spline.Length < 6)
		{
			m_Spline = new Vector3[6];
		}
		Vector3 diff = end.position - start.position;
		float len = diff.magnitude;
		float sqr = ratio * ratio;
		Vector3 ortho = diff.normalized;
		Vector3 randOffset = VectorUtils.ProjectOntoPlane(m_RandOffset, ortho);

		m_Spline[0] = start.position - (start.up * (sqr + 0.1f));
		m_Spline[1] = start.position;
		m_Spline[2] = start.position + (((start.up * (len * 0.4f)) + (randOffset * 0.25f)) * (sqr + 0.1f)) + (diff * 0.3f);
		m_Spline[3] = end.position + (((end.up * (len * 0.4f)) + (randOffset * 0.25f)) * (sqr + 0.1f)) - (diff * 0.3f);
		m_Spline[4] = end.position;
		m_Spline[5] = end.position - (start.up * (sqr + 0.1f));
	}

	/// <summary>
	/// Positions 0 to 3 map to three segments. pos 1.5 gives prev 2 and interpolates between points
	/// 2 and 3 with points 1 and 4 as neighbours at frac 0.5; pos of 3 or more returns zero.
	/// </summary>
	private Vector3 GetPos(float pos)
	{
		if(m_Spline != null)
		{
			int prev = Mathf.FloorToInt(pos);
			float frac = MathUtils.Frac(pos);
			if (prev < 3)
			{
				++prev;
				Vector3 s0 = m_Spline[prev-1];
				Vector3 s1 = m_Spline[prev];
				Vector3 e1 = m_Spline[prev+1];
				Vector3 e0 = m_Spline[prev+2];
				return VectorUtils.CubicHermite(s0, s1, e1, e0, frac);
			}
		}
		return VectorUtils.zero3;
	}

	/// <summary>
	/// Samples a sliding window in 0.05 steps, e.g. ratio 0.6 runs from 0.2 to 2.9999 and ratio 1
	/// gives only the final point. Returns 0 when the ends are within 0.01.
	/// </summary>
	private int GeneratePoints(Transform start, Transform end, float ratio)
	{
		const float LineStep = 0.05f;
		const float LineEnd = 2.9999f;

		Vector3 diff = start.position - end.position;
		float len = diff.magnitude;

		if (len > 0.01f)
		{
			GenerateControlPoints(start, end, ratio);
			m_Points.Clear();

			const float padding = 4;
			const float offset = 3 + padding;
			float within = Mathf.Max(0.0f, (ratio * offset) - padding);
			float withinEnd = Mathf.Min(LineEnd, ratio * offset);
			for (float i = within; i < withinEnd; i += LineStep)
			{
				m_Points.Add(GetPos(i));
			}
			m_Points.Add(GetPos(LineEnd));

			return m_Points.Count;
		}
		else
		{
			return 0;
		}
	}

	private IEnumerator LightConnectionArc_OccasionalUpdate()
	{
		const float LineTime = 3.2f;

		if (m_EffectPrefab != null)
		{
			m_EffectObject = transform.Instantiate(m_EffectPrefab, default(Vector3), default(Quaternion));
			m_EffectObject.SetActive(false);
		}

		bool running = true;
		bool first = true;
		// The first light refresh comes after 10 to 49 passes, later ones every 2 to 4 passes;
		// until then count is 0 and no arc plays.
		int lightRefreshCountdown = Random.Range(10, 50);
		List<LightActivator> otherLights = new List<LightActivator>();
		int count = 0;
		while (running == true)
		{
			PlayerSession player = PlayerSessionManager.GetNearestPlayer(transform.position);
			if (Singleton<ScreenOverlayManager>.Instance.IsScreenFullyCovered == true)
			{
				yield return YieldUtils.Seconds((Random.value + 0.5f) * 5.0f);
			}
			else if(player)
			{
				float distance = Vector3.Distance(player.Position, transform.position);
				if (distance < 30.0f && m_Light.IsOn == true)
				{
					// The first arc after the light comes on starts at once, and later ones wait 1
					// to 3 seconds.
					if (first == false)
					{
						yield return YieldUtils.Seconds((Random.value + 0.5f) * 2.0f);
					}

					if (lightRefreshCountdown <= 0)
					{
						lightRefreshCountdown = Random.Range(2, 5);
						otherLights.Clear();
						int lim = m_Light.Counter.m_AllLights.Count;
						for (int i = 0; i < lim; ++i)
						{
							LightActivator testL = m_Light.Counter.m_AllLights[i];
							if (testL != m_Light && testL != null && testL.IsOn == true)
							{
								otherLights.Add(testL);
							}
						}
						yield return null;
						count = otherLights.Count;
					}
					lightRefreshCountdown--;

					if (count > 0)
					{
						m_RandOffset = Random.insideUnitSphere;
						LightActivator selected = SelectRandom(otherLights);
						if (selected)
						{
							first = false;
							float currTime = 0.0f;
							if (m_EffectObject != null)
							{
								GeneratePoints(transform, selected.transform, 1.0f);
								m_EffectObject.SetActive(true);
								while (currTime < LineTime)
								{
									float ratio = currTime / LineTime;
									// Spline position runs from 0 to 3 as ratio goes from 0 to 1.
									m_EffectObject.transform.position = GetPos(3.0f * ratio);
									currTime += Time.deltaTime;
									yield return null;
								}
								yield return YieldUtils.Seconds(m_EffectEndGracePeriod); //artificial effect destroy wait
								m_EffectObject.SetActive(false);
							}
						}
					}
				}
				else if(distance < 30.0f)
				{
					// Resetting the flag means the next arc after the light turns on again starts
					// without a delay.
					first = true;
					yield return null;
				}
				else
				{
					yield return YieldUtils.Seconds((Random.value + 0.5f) * 5.0f);
				}
			}
			else
			{
				yield return YieldUtils.Seconds((Random.value + 0.5f) * 5.0f);
			}

			// Guarantees a frame passes each loop even when no branch above yielded.
			yield return null;
		}
	}
}
