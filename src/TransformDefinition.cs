/*
 * Keeps a stack of attractor set prefabs with the base prefab at the bottom. The top prefab is
 * instantiated under this transform at the avatar's attractor pose, and the previous instance is
 * destroyed. Push adds a prefab, shows it and disables extra bubble attraction. Pop removes the
 * topmost matching entry and shows whatever is then on top. ClearAttractorSets trims the stack to
 * the base. Start places the base first, so pushes made after it keep the base at index 0.
 */
using System;
using System.Collections.Generic;
using Discord;
using UnityEngine;

public class TransformDefinition : MonoBehaviour
{
	public int m_TransformHierarchy;

	public bool m_Audio = true;

	public GameObject m_BaseAttractorSetPrefab;

	private Avatar m_Avatar;

	private GameObject m_ActiveAttratorSet;

	private GameObject m_CurrentSetPrefab;

	private List<GameObject> m_AttractorSets = new List<GameObject>();

	private void Start()
	{
		this.m_Avatar = base.GetComponentInParent<Avatar>();
		if (this.m_Avatar != null)
		{
			this.m_AttractorSets.Add(this.m_BaseAttractorSetPrefab);
			this.SetAttractorSet(this.m_BaseAttractorSetPrefab);
		}
	}

	public bool PushAttractorSet(GameObject newSet)
	{
		this.m_AttractorSets.Add(newSet);
		this.SetAttractorSet(newSet);
		BubbleManager.DisableExtraAttraction();
		return true;
	}

	public bool PopAttractorSet(GameObject oldSet)
	{
		// The base entry is never popped. For example, popping A from [base, A] leaves [base] and
		// shows the base.
		if (this.m_AttractorSets.Count < 2)
		{
			return false;
		}
		bool removed = false;
		// Searching from the top removes the most recent occurrence of a set that was pushed
		// twice.
		for (int i = this.m_AttractorSets.Count - 1; i >= 0; i--)
		{
			if (this.m_AttractorSets[i] == oldSet)
			{
				this.m_AttractorSets.RemoveAt(i);
				removed = true;
				break;
			}
		}
		if (removed)
		{
			this.SetAttractorSet(this.m_AttractorSets[this.m_AttractorSets.Count - 1]);
		}
		return removed;
	}

	/// <summary>
	/// Clears every pushed set but keeps the base one, so later pops still find it.
	/// </summary>
	public void ClearAttractorSets()
	{
		if (this.m_AttractorSets.Count > 1)
		{
			// No re-instantiation happens here; the shown instance stays until the next push or
			// pop.
			this.m_AttractorSets.RemoveRange(1, this.m_AttractorSets.Count - 1);
		}
	}

	private void SetAttractorSet(GameObject newSet)
	{
		// A null entry leaves the current instance in place.
		if (newSet == null)
		{
			return;
		}
		// When the requested prefab matches the one shown, the instance is kept rather than
		// rebuilt.
		if (this.m_Avatar != null && this.m_CurrentSetPrefab != newSet)
		{
			if (this.m_ActiveAttratorSet)
			{
				// Destroy takes effect later in the frame, so detaching first removes the old
				// instance from this hierarchy before child objects are reset below.
				this.m_ActiveAttratorSet.transform.SetParent(null);
				UnityEngine.Object.Destroy(this.m_ActiveAttratorSet);
			}
			this.m_ActiveAttratorSet = this.transform.InstantiateDisabled(newSet, this.m_Avatar.AttractorSetPosition, this.m_Avatar.AttractorSetRotation);
			this.m_ActiveAttratorSet.SetActive(true);
			if (this.m_Avatar.Player)
			{
				this.m_Avatar.Player.AssignGameObject(this.m_ActiveAttratorSet);
			}
			this.m_Avatar.ResetChildObjects();
			this.m_CurrentSetPrefab = newSet;
		}
	}
}
