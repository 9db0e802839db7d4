/*
 * Switches level-of-detail branches so that, after each switch, at most one branch root is active,
 * driven by visibility and distance-band reports from LODVisManager. On enable, once any scene
 * load has finished, it reconciles the active branches, collects each branch's responders,
 * computes world bounds from the first branch and registers itself. Each report becomes an
 * expected index; m_Branches.Count means every branch is off and m_OffNode is shown. When a
 * responder blocks a switch, a coroutine retries it until it succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class StructuralLOD : ExtendedMonoBehaviour, ILODResponder
{
	[Serializable]
	public class LODNode
	{
		public GameObject								m_Root;

		[HideInInspector]
		public LODResponderMonoBehaviour[]				m_Responders;

		/// <summary>
		/// True when every responder is inactive or agrees; the loop stops at the first refusal.
		/// Before GatherResponders has run, the array is null and the branch may always be
		/// disabled.
		/// </summary>
		public bool CanDisable()
		{
			bool can = true;

			if(m_Responders != null)
			{
				for(int i = m_Responders.Length, j = 0; j < i && can; j++)
				{
					can = m_Responders[j].isActiveAndEnabled == false ||
						m_Responders[j].CanDisable();
				}
			}

			return can;
		}

		public void Disable()
		{
			if(m_Responders != null)
			{
				for(int i = m_Responders.Length, j = 0; j < i; j++)
				{
					// Only responders that are still enabled get PreDisable, and they get it
					// before they are switched off and the root is deactivated.
					if(m_Responders[j].enabled)
					{
						m_Responders[j].PreDisable();
						m_Responders[j].enabled = false;
					}
				}
			}

			if(m_Root != null)
			{
				m_Root.SetActive(false);
			}
		}

		public void Enable()
		{
			if(m_Responders != null)
			{
				for(int i = m_Responders.Length, j = 0; j < i; j++)
				{
					m_Responders[j].enabled = true;
				}
			}

			if(m_Root != null)
			{
				m_Root.SetActive(true);
			}
		}
	}

	public GameObject								m_OffNode;
	[SerializeField]
	public List<LODNode>							m_Branches = new List<LODNode>();
	public bool										m_Movable;
	public bool										m_ParentCanOverride;
	public bool										m_DistanceBandOnly;
	public float									m_MinimumRadius;

	public int										m_IdealLODSet = -1;
	private DSphere									m_Bounds = new DSphere();
	private DSphere									m_LocalBounds = new DSphere();
	/// <summary>
	/// Index of the active branch: -1 for none, and m_Branches.Count when only m_OffNode is shown.
	/// </summary>
	private int										m_CurrLOD = -1;
	private int										m_ExpectedBand = -1;
	private bool									m_ExpectedVisible = true;
	private bool									m_CameraVisible = true;
	private IntDelegate 							m_ChangedCallback;
	private float									m_MaxOverrideRadius;
	private uint									m_LODHandle = 0xffffffff;
	private int										m_ExpectedLOD;
	private bool									m_UpdatingLOD;
	private Vector3									m_LODPosition;

	public bool IsCameraVisible
	{
		get
		{
			return m_CameraVisible;
		}
	}

	public int GetIdealLODSet()
	{
		if(m_ParentCanOverride)
		{
			LODOverride over = GetComponentInParent<LODOverride>();
			if(over != null)
			{
				return over.m_IdealLODSet;
			}
		}

		return m_IdealLODSet;
	}

	private void Awake()
	{
		if(BootLoader.Booted)
		{
			MovableOverride over = GetComponentInParent<MovableOverride>();

			if(over != null)
			{
				m_Movable = over.m_MakeChildren == MovableOverride.Type.Movable;
			}
		}
	}

	private void OnEnable()
	{
		if(BootLoader.Booted)
		{
			StartCoroutine(HandleStartUp());
		}
	}

	private void OnDisable()
	{
		// Stopping coroutines also ends any pending retry, so m_UpdatingLOD is cleared to let a
		// later enable apply reports directly.
		LODVisManager.RemoveResponder(m_LODHandle);
		StopAllCoroutines();
		m_UpdatingLOD = false;
	}

	private void GatherResponders()
	{
		for(int i = m_Branches.Count, j = 0; j < i; j++)
		{
			if(m_Branches[j] != null && m_Branches[j].m_Root != null)
			{
				m_Branches[j].m_Responders = m_Branches[j].m_Root.GetComponentsInChildren<LODResponderMonoBehaviour>(true);
			}
		}
	}

	/// <summary>
	/// Only active-self meshes under the first branch count. Example: extents (1,1,1) at lossy
	/// scale (2,2,2) give a sphere of radius about 3.46 around the transformed mesh centre. The
	/// merged radius is then raised to at least m_MinimumRadius times the largest lossy-scale
	/// magnitude seen.
	/// </summary>
	private void CalcBounds()
	{
		m_LocalBounds.position = VectorUtils.zero3;
		m_LocalBounds.radius = m_MinimumRadius;
		m_MaxOverrideRadius = m_MinimumRadius;
		m_Bounds.position = transform.position;
		m_Bounds.radius = m_MinimumRadius;

		if(m_Branches.Count > 0)
		{
			if(m_Branches[0] == null || m_Branches[0].m_Root == null)
			{
				return;
			}

			m_MaxOverrideRadius = m_MinimumRadius * m_Branches[0].m_Root.transform.lossyScale.magnitude;
			MeshFilter[] filters = m_Branches[0].m_Root.GetComponentsInChildren<MeshFilter>(true);
			int numFilters = filters.Length;
			bool firstVal = true;

			for(int i = 0; i < numFilters; i++)
			{
				MeshFilter filter = filters[i];

				if(filter != null)
				{
					if(filter.sharedMesh != null)
					{
						if(filter.gameObject.activeSelf)
						{
							Vector3 globalSca = filter.transform.lossyScale;

							Vector3 bounds = PhysicsUtils.MultiplyVectors(
								filter.sharedMesh.bounds.extents, globalSca);

							float radius = bounds.magnitude;

							Vector3 globalBoundCenter = filter.sharedMesh.bounds.center;

							globalBoundCenter = filter.transform.TransformPoint(globalBoundCenter);

							m_MaxOverrideRadius = Mathf.Max(m_MaxOverrideRadius,
								m_MinimumRadius * globalSca.magnitude);

							DSphere newSph = new DSphere(globalBoundCenter, radius);

							if(firstVal)
							{
								m_Bounds = newSph;
								firstVal = false;
							}
							else
							{
								m_Bounds.Add(newSph);
							}
						}
					}
				}
			}

			m_Bounds.radius = Mathf.Max(m_MaxOverrideRadius, m_Bounds.radius);

			m_LocalBounds.position = transform.InverseTransformPoint(m_Bounds.position);
		}
	}

	public void AddCallOnChange(IntDelegate del)
	{
		// Removing first keeps a delegate from being registered twice; removing one that is absent
		// does nothing.
		m_ChangedCallback -= del;
		m_ChangedCallback += del;
	}

	public void RemoveCallOnChange(IntDelegate del)
	{
		m_ChangedCallback -= del;
	}

	/// <summary>
	/// Returns true when nothing needs changing or the switch happened. Returns false, changing
	/// nothing, when the current branch refuses to be disabled.
	/// </summary>
	private bool ApplyExpectedLOD()
	{
		if(m_ExpectedLOD != m_CurrLOD)
		{
			bool safe = true;

			if(m_CurrLOD >= 0 && m_CurrLOD < m_Branches.Count)
			{
				safe = m_Branches[m_CurrLOD].CanDisable();
			}

			if(safe)
			{
				m_CurrLOD = m_ExpectedLOD;

				for(int i = m_Branches.Count, j = 0; j < i; j++)
				{
					m_Branches[j].Disable();
				}

				bool enable = false;

				// An expected index of m_Branches.Count or more enables no branch, so m_OffNode is
				// activated instead.
				if(m_CurrLOD < m_Branches.Count)
				{
					m_Branches[m_CurrLOD].Enable();
					enable = true;
				}

				if(m_OffNode != null)
				{
					m_OffNode.SetActive(!enable);
				}

				if(m_ChangedCallback != null)
				{
					m_ChangedCallback(m_CurrLOD);
				}

				return true;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Band 0 keeps its index even when not visible. Example: with 3 branches, visible false and
	/// band 2 give expected LOD 3, meaning all branches off; with m_DistanceBandOnly set, it stays
	/// at 2.
	/// </summary>
	private bool TrySetLOD(bool visible, int distanceBand)
	{
		int band = distanceBand;

		if(band != 0)
		{
			if(m_DistanceBandOnly == false)
			{
				if(visible == false)
				{
					band = m_Branches.Count;
				}
			}
		}

		m_ExpectedLOD = band;

		if(ApplyExpectedLOD())
		{
			return true;
		}

		return false;
	}

	private IEnumerator LazyPositionCheck()
	{
		// Every 0.2 to 0.5 seconds, if the last reported bounds centre and the transform position
		// are more than 0.5 units apart (squared 0.25), the bounds are re-placed and LODVisManager
		// is notified.
		float updateDistanceThresholdSq = 0.5f * 0.5f;

		while(true)
		{
			yield return YieldUtils.Seconds(UnityEngine.Random.Range(0.2f, 0.5f));

			float updateDistanceSq = VectorUtils.DistanceSq(m_LODPosition, transform.position);

			if(updateDistanceSq > updateDistanceThresholdSq)
			{
				m_Bounds.position = transform.TransformPoint(m_LocalBounds.position);
				m_LODPosition = m_Bounds.position;

				LODVisManager.UpdateResponder(m_LODHandle);
			}
		}
	}

	/// <summary>
	/// With several active roots, the last active one is kept and the rest are disabled. Example:
	/// roots 0 and 2 active give m_CurrLOD 2, with branch 0 disabled.
	/// </summary>
	private void ValidateInitialState()
	{
		int enableNum = 0;
		int numNodes = m_Branches.Count;
		int index = 0;

		for(int i = 0; i < numNodes; i++)
		{
			if(m_Branches[i].m_Root != null && m_Branches[i].m_Root.gameObject.activeSelf)
			{
				enableNum++;
				index = i;
			}
		}

		if(enableNum == 0)
		{
			m_CurrLOD = -1;
		}
		else if(enableNum == 1)
		{
			m_CurrLOD = index;
		}
		else
		{
			for(int i = 0; i < numNodes; i++)
			{
				if(i != index)
				{
					m_Branches[i].Disable();
				}
			}

			m_CurrLOD = index;
		}
	}

	private IEnumerator HandleStartUp()
	{
		if(SceneLoader.Exists)
		{
			while(SceneLoader.Instance.IsLoading)
			{
				// Polls at random intervals of up to one second, so instances do not all resume on
				// the same frame.
				yield return new WaitForSecondsRealtime(UnityEngine.Random.value);
			}
		}

		// We need to validate whether or not our initial state matches between what's
		// enabled in the scene and what's in our list of nodes.
		ValidateInitialState();

		yield return new WaitForSecondsRealtime(UnityEngine.Random.value);

		GatherResponders();
		CalcBounds();

		m_LODHandle = LODVisManager.AddResponder(this);

		m_LODPosition = m_Bounds.position;

		if(m_Movable)
		{
			StartCoroutine(LazyPositionCheck());
		}

		yield break;
	}

	/// <summary>
	/// Retries every 0.1 to 0.3 seconds with the most recent m_ExpectedVisible and m_ExpectedBand,
	/// not with the report that started it.
	/// </summary>
	private IEnumerator HandleLODUpdate()
	{
		m_UpdatingLOD = true;
		bool running = true;

		while(running)
		{
			float waitTime = UnityEngine.Random.Range(0.1f, 0.3f);
			yield return new WaitForSecondsRealtime(waitTime);

			if(TrySetLOD(m_ExpectedVisible, m_ExpectedBand))
			{
				running = false;
			}
		}

		m_UpdatingLOD = false;

		yield break;
	}

	public void OnVisibilityStateChanged(bool visible, int distanceBand)
	{
		m_CameraVisible = visible;
		
		bool forceEnabled = visible;

		if(distanceBand == 0)
		{
			forceEnabled = true;
		}

		m_ExpectedBand = distanceBand;
		m_ExpectedVisible = visible;

		// While a retry runs, a report only updates the expected values, which the retry picks up
		// on its next attempt.
		if(!m_UpdatingLOD)
		{
			if(!TrySetLOD(forceEnabled, distanceBand))
			{
				StartCoroutine(HandleLODUpdate());
			}
		}
	}

	public void OnIndexChanged(uint newIndex)
	{
		m_LODHandle = newIndex;
	}

	public Vector4 GetPositionAndRadius()
	{
		return new Vector4(m_Bounds.position.x, m_Bounds.position.y, m_Bounds.position.z, m_Bounds.radius);
	}

	private void OnDrawGizmosSelected()
	{
		// Colours LODs 0 to 3; any other value keeps the previous Gizmos colour, and blue
		// overrides while a retry is pending.
		switch(m_CurrLOD)
		{
			case 0:
				Gizmos.color = Color.red;
				break;

			case 1:
				Gizmos.color = Color.yellow;
				break;

			case 2:
				Gizmos.color = Color.green;
				break;

			case 3:
				Gizmos.color = Color.white;
				break;
		}

		if(m_UpdatingLOD)
		{
			Gizmos.color = Color.blue;
		}

		Gizmos.DrawSphere(m_Bounds.position, m_Bounds.radius);
	}
}
