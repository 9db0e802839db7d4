/*
 * Groups the BubbleAttractor children of an avatar and reports their totals. After boot, OnEnable
 * caches the avatar and the attractors. Each frame, Update sums the bubble counts of enabled
 * attractors, writes them to player data and the avatar, and aligns this object with the avatar's
 * facing. Focus radius, eye height, ownership distance and max speed are the inspector values
 * multiplied by the avatar's active scaler. On disable, attractor positions are saved on the
 * avatar by genus, the count is reported as zero and the buoyancy-drag override is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class AttractorSet : MusicSyncMonoBehaviour
{
	public float      m_FocusRadius       = 1.0f;
	public float      m_MaxVelocity       = 4.0f;
	public float      m_InAirMaxVelocityMultiplier = 1.0f;
	public float      m_OwnershipDistance = 2.0f;
	public int        m_MinBubbleCount    = 5;
	
	public float      m_EyeHeight;
	
	public bool       m_OverrideBuoyancyDrag;
	
	private Avatar         m_Avatar;
	private BubbleAttractor[]  m_Attractors;
	
	private GameFloatValue     m_BubbleNumber = new GameFloatValue();
	private GameEvent          m_AttractorSetEnabled  = new GameEvent();
	private GameEvent          m_AttractorSetDisabled = new GameEvent();
	
	private float             m_OverrideSpeedScale = 1.0f;
	
	
	/// <summary>
	/// Every existing genus list is cleared first, so the avatar keeps only the positions from the
	/// set disabled most recently; lists for genera absent from this set remain, but empty.
	/// </summary>
	private void  StorePreviousAttractors()
	{
		if (m_Avatar != null)
		{
			foreach (int genus in m_Avatar.m_PreviousAttractors.Keys)
			{
				m_Avatar.m_PreviousAttractors[genus].Clear();
			}
		
			for (int i = 0, cnt = m_Attractors.Length; i < cnt; ++i)
			{
				BubbleAttractor attractor = m_Attractors[i];
			
				if (attractor != null)
				{
					if (!m_Avatar.m_PreviousAttractors.ContainsKey(attractor.m_Genus))
						m_Avatar.m_PreviousAttractors.Add(attractor.m_Genus, new List<Vector3>());
					
					m_Avatar.m_PreviousAttractors[attractor.m_Genus].Add(m_Attractors[i].transform.position);
				}
			}
		}
	}
	
	private void  OnEnable()
	{
		// Before boot, references stay null, and CurrentBubbleVolume indexes m_Attractors
		// without a null check.
		if (BootLoader.Booted)
		{
			m_Avatar = GetComponentInParent<Avatar>();
			
			m_Attractors = GetComponentsInChildren<BubbleAttractor>();
			
			SetRotation();
			
			m_AttractorSetEnabled.Signal();
	
			if (m_OverrideBuoyancyDrag)
				BubbleManager.m_OverrideBuoyancyDrag = true;
		}
	}
	
	private void OnDisable()
	{
		StorePreviousAttractors();
		
		m_AttractorSetDisabled.Signal();
	
		UpdatePlayerData(0);
	
		// The flag is static on BubbleManager, so disabling any set clears it, whichever set
		// turned it on.
		BubbleManager.m_OverrideBuoyancyDrag = false;
	}
	
	
	private void  UpdatePlayerData( int  bubbleCount )
	{
		if (m_Avatar != null)
		{
			PlayerSession  player = m_Avatar.Player;
			
			if (player != null)
			{
				BubblesGame.SetPlayerDataValue("CurrentBubbleCount", bubbleCount);
				BubblesGame.SetPlayerDataValue("CurrentBubbleRadius", GetCurrentFocusRadius());
				BubblesGame.SetPlayerDataValue("TotalBubbleCount", BubbleDataCounter.s_CountedBubbles);
				
				m_BubbleNumber.Value = (float) bubbleCount;
				
				m_Avatar.BubbleNumber = bubbleCount;
			}
		}
	}
	
	private void  Update()
	{
		UpdateBubbleCount();
		SetRotation();
	}
	
	private void  UpdateBubbleCount()
	{
		int  bubbleCount = 0;
		
		// m_Attractors stays null until OnEnable runs after boot; until then the count is zero and
		// player data is still written with 0.
		for (int count = (m_Attractors != null ? m_Attractors.Length : 0), i = 0; i < count; ++i)
		{
			if (m_Attractors[i].enabled)
				bubbleCount += m_Attractors[i].BubbleCount();
		}
		
		UpdatePlayerData(bubbleCount);
	}
	
	
	public float  CurrentBubbleVolume()
	{
		float  result = 0.0f;
		
		for (int count = m_Attractors.Length, i = 0; i < count; ++i)
		{
			if (m_Attractors[i].enabled)
				result += m_Attractors[i].BubbleVolume();
		}
		
		return  result;
	}
	
	
	public float  CurrentAttractorVolume()
	{
		float  result = 0.0f;
		
		for (int count = (m_Attractors != null ? m_Attractors.Length : 0), i = 0; i < count; ++i)
		{
			if (m_Attractors[i].enabled)
				result += m_Attractors[i].Volume();
		}
		
		return  result;
	}
	
	
	private void  SetRotation()
	{
		if (m_Avatar)
			transform.rotation = m_Avatar.AttractorSetRotation;
	}
	
	
	/// <summary>
	/// This getter and the next two read m_Avatar without a null check, so they need OnEnable to
	/// have found an avatar.
	/// </summary>
	public float  GetCurrentEyeHeight()
	{
		float  height = m_EyeHeight;
		
		if (m_Avatar.ActiveScaler)
		{
			float  scale = m_Avatar.ActiveScaler.GetScale();
			// Below m_MinBubbleCount bubbles on the scaler, eye height is 0 at any scale; with the
			// default of 5, a scaler holding 4 gives 0, and one holding 5 at scale 2 gives twice
			// m_EyeHeight.
			if( m_Avatar.ActiveScaler.m_BubbleCount < m_MinBubbleCount )
				return 0.0f;
			height *= scale;
		}
		
		return  height;
	}
	
	
	public float  GetCurrentFocusRadius()
	{
		float  radius = m_FocusRadius;
		
		if (m_Avatar.ActiveScaler)
			radius *= m_Avatar.ActiveScaler.GetScale();
		
		return  radius;
	}
	
	
	public float  GetCurrentMaxSpeed()
	{
		float  speed = m_MaxVelocity;
		
		if (m_Avatar.ActiveScaler)
			speed *= m_Avatar.ActiveScaler.GetSpeedScale();
		
		// Airborne means neither on the ground nor floating; m_MaxVelocity 4, speed scale 1.5,
		// in-air multiplier 0.5 and override 1 give 4 × 1.5 × 0.5 = 3.
		if (!m_Avatar.State.Check(AvatarStateFlag.OnGround) && !m_Avatar.State.Check(AvatarStateFlag.Floating))
			speed *= m_InAirMaxVelocityMultiplier;
		
		return  speed * m_OverrideSpeedScale;
	}
	
	
	public float  GetCurrentOwnershipDistance()
	{
		float  dist = m_OwnershipDistance;
		
		// Unlike the other getters, this one also works without an avatar, returning the unscaled
		// distance.
		if (m_Avatar != null && m_Avatar.ActiveScaler)
			dist *= m_Avatar.ActiveScaler.GetScale();
		
		return  dist;
	}
	
	
	/// <summary>
	/// Calling this with no argument resets the extra speed multiplier to 1.
	/// </summary>
	public void  SetOverrideSpeedScale( float  newScale = 1.0f )
	{
		m_OverrideSpeedScale = newScale;
	}
}
