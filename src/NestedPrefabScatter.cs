/*
 * Scatters copies of several prefabs over a disc around the object. GenerateSpawnPositions fills
 * parallel lists of position, rotation, scale and prefab slot from a random source seeded by the
 * object's position. OnBuild then creates one copy per entry. The lists are regenerated only while
 * dirty, so changes to settings or placement need MarkAsDirty.
 */
using UnityEngine;
using System.Collections.Generic;

using Discord;

public partial class NestedPrefabScatter : NestedPrefabBase
{
	public float m_Probability = 1.0f;
	public GameObject[] m_Prefabs;
	public float m_Radius = 2.0f;
	public float m_InnerScale = 1.0f;
	public float m_OuterScale = 0.3f;
	public float m_Density = 1.0f;
	public LayerMask m_LayerMask;
	public int m_ProbabilityLayer = 0;
	public AnimationCurve m_ProbabilityByRadius = new AnimationCurve( new Keyframe( 0.0f, 1.0f ), new Keyframe( 1.0f, 1.0f ) );
	
	[Range(0.0f, 8.0f)]
	public float m_SizeCurve = 1.0f;
	[Range(0.0f, 8.0f)]
	public float m_DistributionCurve = 1.0f;
	[Range(0.0f, 1.0f)]
	public float m_NormalVariation = 0.1f;
	[Range(0.0f, 1.0f)]
	public float m_NormalAwayFromCentreCurve = 1.0f;
	[Range(0.0f, 5.0f)]
	public float m_NormalAwayFromCentreScale = 0.0f;
	[Range(-3.0f, 3.0f)]
	public float m_GroundOffset = -0.2f;
	[Range(0.0f, 1.0f)]
	public float m_FacingVariation = 1.0f;

	public float m_ScaleVariance = 0.0f;

	public bool m_followTerrainNormal = true;

	public bool m_showGizmo = true;

	/// <summary>
	/// The hidden lists are parallel: entry i of each one describes a single copy.
	/// </summary>
	[HideInInspector]
	public List<Vector3> m_SpawnPos;
	[HideInInspector]
	public List<Vector3> m_SpawnScale;
	[HideInInspector]
	public List<Quaternion> m_SpawnRot;
	[HideInInspector]
	public List<int> m_SpawnSlot;

	/// <summary>
	/// Filled when positions are generated, from this object and its children; it stays null until
	/// then.
	/// </summary>
	ScatterBlocker[] m_Stoppers;

	SeedRandom m_RandSrc;
	
	private bool m_Dirty = true;

	public override bool Built
	{
		// Unbuild keeps blocker children, so with two blockers the scatter counts as built only
		// from three children; before generation any child counts.
		get { return !Building && (m_Stoppers != null ? (transform.childCount > m_Stoppers.Length) : transform.childCount > 0); }
	}
	
	public void MarkAsDirty()
	{
		m_Dirty = true;
	}

	/// <summary>
	/// A point is blocked when its 3D distance to any blocker is within that blocker's radius, so
	/// 1.5 from a radius-2 blocker is blocked.
	/// </summary>
	private bool IsBlocked( Vector3 position, float scale )
	{
		if (m_Stoppers != null)
		{
			int n = m_Stoppers.Length;

			for (int i = 0; i < n; ++i)
			{
				float distance = (m_Stoppers[i].transform.position - position).magnitude;
				if (distance <= m_Stoppers[i].m_Radius)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	public void GenerateSpawnPositions()
	{
		// Does nothing when clean or when no prefab is set; callers must ensure m_Prefabs is not
		// null.
		if (m_Dirty && m_Prefabs.Length > 0)
		{
			m_Stoppers = GetComponentsInChildren<ScatterBlocker>();

			m_Dirty = false;

			m_SpawnPos = new List<Vector3>();
			m_SpawnRot = new List<Quaternion>();
			m_SpawnScale = new List<Vector3>();
			m_SpawnSlot = new List<int>();

			// Seeding from the position string repeats the same layout for the same position and
			// changes it when the object moves.
			m_RandSrc = new SeedRandom(transform.position.ToString());

			// Candidates equal the disc area times density, with at least one: radius 2 and
			// density 1 give floor(12.57) = 12.
			int count = Mathf.Max( 1, Mathf.FloorToInt( m_Radius * m_Radius * Mathf.PI * m_Density ) );
			for (int n = 0; n < count; ++n)
			{
				Vector3 position;
				Quaternion rotation;
				Vector3 scale;
				int spawnSlot;

				if (n == 0)
				{
					if (GetSpawnPosition( transform.position, m_InnerScale, out position, out rotation, out scale, out spawnSlot))
					{
						m_SpawnPos.Add( position );
						m_SpawnRot.Add( rotation );
						m_SpawnScale.Add( scale );
						m_SpawnSlot.Add( spawnSlot );
					}
				}
				else
				{
					Vector2 rand = m_RandSrc.insideUnitCircle;
					Vector3 pos = new Vector3( rand.x, 0.0f, rand.y );

					// The random point's distance, scaled to m_Radius, is reshaped by the
					// distribution curve, and its size is taken at that reshaped distance.
					float rad = GetDistributedRadius( pos.magnitude * m_Radius );
					float scaleAtRadius = GetScale( rad );

					pos = pos.SafeNormalize() * rad;

					pos = (transform.position + transform.rotation * pos);

					// Only candidates accepted by GetSpawnPosition are stored, so the lists can be
					// shorter than the candidate count.
					if (GetSpawnPosition( pos, scaleAtRadius, out position, out rotation, out scale, out spawnSlot ))
					{
						m_SpawnPos.Add( position );
						m_SpawnRot.Add( rotation );
						m_SpawnScale.Add( scale );
						m_SpawnSlot.Add( spawnSlot );
					}
				}
			}
		}
	}

	/// <summary>
	/// Generates the spawn positions (when dirty) and builds the prefabs at them.
	/// </summary>
	public override void OnBuild( IJobInterface buildJob )
	{
		if (m_Prefabs != null && m_Prefabs.Length > 0)
		{
			GenerateSpawnPositions();
			int n = m_SpawnPos.Count;
			for (int i = 0; i < n; ++i)
			{
				// The slot wraps by the prefab count, so slot 5 with 3 prefabs picks index 2; the
				// pose is set after creation.
				GameObject inst = transform.Instantiate( m_Prefabs[m_SpawnSlot[i] % m_Prefabs.Length], default(Vector3), default(Quaternion) );

				if (inst)
				{
					inst.transform.position = m_SpawnPos[i];
					inst.transform.rotation = m_SpawnRot[i];
					inst.transform.localScale = m_SpawnScale[i];
				}
			}
		}

		buildJob.Finish();
	}
	
	/// <summary>
	/// Removes each direct child that has no ScatterBlocker, whether or not the scatter is built,
	/// and always returns true.
	/// </summary>
	public override bool Unbuild()
	{
		Transform[] children = new Transform[transform.childCount];
		int count = transform.childCount;
		int removeable = 0;
		for (int n = 0; n < count; ++n)
		{
			Transform child = transform.GetChild(n);
			if (child.GetComponent<ScatterBlocker>() == null)
			{
				children[removeable] = transform.GetChild( n );
				++removeable;
			}
		}

		for (int n = 0; n < removeable; ++n)
		{
			GameObject child = children[n].gameObject;
			CorrectDestroy( child );
		}

		return true;
	}

	/// <summary>
	/// Applies a power curve to the distance as a fraction of m_Radius: radius 4, curve 2 and
	/// distance 2 give 0.5^2 × 4 = 1.
	/// </summary>
	float GetDistributedRadius( float radius )
	{
		if (radius > 0.001f)
		{
			float frac = radius / m_Radius;
			return Mathf.Pow( frac, m_DistributionCurve ) * m_Radius;
		}
		return 0.0f;
	}

	/// <summary>
	/// Lerps from outer to inner scale by closeness to the centre raised to m_SizeCurve: radius 4,
	/// distance 2, curve 1 and scales 1/0.3 give 0.65.
	/// </summary>
	float GetScale( float radius )
	{
		if (radius > 0.001f)
		{
			float frac = 1.0f - Mathf.Min( 1.0f, (radius / m_Radius) );
			frac = Mathf.Pow( frac, m_SizeCurve );
			return Mathf.Lerp( m_OuterScale, m_InnerScale, frac );
		}
		return m_InnerScale;
	}

	private void DrawCircle( float radius, float inStep )
	{
	 	float distributedRadius = GetDistributedRadius( radius );
		float scaleAtRadius = GetScale( distributedRadius );
		
		// Stops spokes from passing the centre: at radius 0.5 with step 0.5, inStep becomes 0 and
		// no spokes are drawn.
		inStep = Mathf.Min( inStep, Mathf.Max( radius - inStep, 0.0f ) );

		float distributedInStep = GetDistributedRadius( radius - inStep );
		float scaleInStep = GetScale( distributedInStep );
		
		int segments = 36;
		Vector3 prev = new Vector3(0.0f, 0.0f, 1.0f);
		for (int n = 0; n < segments; ++n)
		{
			float sphereFactor = (n + 1)/(float)segments;
			float angle = 2 * Mathf.PI * sphereFactor;
			Vector3 point = new Vector3( Mathf.Sin( angle ), 0.0f, Mathf.Cos( angle ) );
			Vector3 a = (transform.position + transform.rotation * ((prev * distributedRadius) + Vector3.up * scaleAtRadius * m_Radius * 0.4f));
			Vector3 b = (transform.position + transform.rotation * ((point * distributedRadius) + Vector3.up * scaleAtRadius * m_Radius * 0.4f));
			Gizmos.DrawLine( a, b );

			if (inStep > 0.0f)
			{
				Vector3 c = (transform.position + transform.rotation * ((point * distributedInStep) + Vector3.up * scaleInStep * m_Radius * 0.4f));
				Gizmos.DrawLine( c, b );
			}
			prev = point;
		}
	}

	void OnDrawGizmos()
	{
		if (m_showGizmo && !Application.isPlaying)
		{
			// Radius 2 gives floor(2/0.5) = 4 rings, respaced by 2/3 so they span from 0 to the
			// full radius; the minimum of 3 avoids dividing by zero.
			float step = (m_Radius < 6.0f) ? 0.5f : 2.0f;
			int steps = Mathf.Max( 3, Mathf.FloorToInt( m_Radius / step ) );
			step = m_Radius / (steps - 1);
			for (int n = 0; n < steps; ++n)
			{
				float frac = n / (float) (steps - 1);
				DrawCircle( m_Radius * frac, step );
			}
			Gizmos.color = Color.green;
			
			int count = m_SpawnPos.Count;
			for (int n = 0; n < count; ++n)
			{
				Gizmos.DrawRay( m_SpawnPos[n], m_SpawnRot[n].Up() * m_SpawnScale[n].x );
			}
			
			if (m_Stoppers != null)
			{
				for (int n = 0; n < m_Stoppers.Length; ++n)
					m_Stoppers[n].DrawBlockerGizmo();
			}
		}
	}
}
