/*
 * Guards an Animator and restores it across LOD disabling. Disabling is refused while the animator
 * is inactive, uninitialised, in a transition on any layer, or in a state tagged blocklod.
 * PreDisable records each layer's current state. The next enable after boot replays those states
 * at their saved times and reapplies cached parameters through a parent setter.
 */
using Discord;
using UnityEngine;
using System.Collections.Generic;

public class LODResponder_Animator : LODResponderMonoBehaviour
{
	Animator						m_Anim						= null;
	/// <summary>
	/// The list index is the layer index. It is cleared after replay, so an enable without an
	/// earlier PreDisable replays nothing.
	/// </summary>
	List<AnimatorStateInfo>			m_SavedStates				= null;
	AnimationParameterSetter		m_ParameterSetter			= null;

	Animator						Anim
	{
		get
		{
			if (m_Anim == null)
			{
				m_Anim = GetComponent<Animator>();
			}

			return m_Anim;
		}
	}

	AnimationParameterSetter		Setter
	{
		get
		{
			if (m_ParameterSetter == null)
			{
				m_ParameterSetter = this.GetComponentInParents<AnimationParameterSetter>();
			}

			return m_ParameterSetter;
		}
	}
	
	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			Animator a = Anim;
			if (a && m_SavedStates != null)
			{
				int count = m_SavedStates.Count;
				for (int i=0; i<count; i++)
				{
					AnimatorStateInfo state = m_SavedStates[i];

					// Passing the saved normalized time resumes each layer where it stopped
					// instead of restarting its state.
					a.Play( state.fullPathHash, i, state.normalizedTime );
				}

				m_SavedStates.Clear();

				AnimationParameterSetter setter = Setter;
				if (setter)
				{
					setter.SetCachedParameters();
				}
			}
		}
	}

	static int s_BlockLodHash = Animator.StringToHash ("blocklod");

	public override bool CanDisable()
	{
		Animator a = Anim;
		if (a)
		{
			if (!a.isActiveAndEnabled || !a.isInitialized)
			{
				return false;
			}

			int layerCount = a.layerCount;
			for (int i=0; i<layerCount; i++)
			{
				if (a.IsInTransition(i))
				{
					return false;
				}

				AnimatorStateInfo state = a.GetCurrentAnimatorStateInfo(i);
				if (state.tagHash == s_BlockLodHash)
				{
					return false;
				}
			}
		}

		return true;
	}

	public override void PreDisable()
	{
		Animator a = Anim;
		if (a && a.isActiveAndEnabled && a.isInitialized)
		{
			if (m_SavedStates == null)
			{
				m_SavedStates = new List<AnimatorStateInfo>();
			}

			int layerCount = a.layerCount;
			for (int i=0; i<layerCount; i++)
			{
				m_SavedStates.Add( a.GetCurrentAnimatorStateInfo(i) );
			}
		}
	}
}
