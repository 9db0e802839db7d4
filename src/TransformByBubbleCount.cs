/*
 * Each frame picks the last Config whose m_MinBubbles is at or below the player's
 * CurrentBubbleCount. OverrideIntoSet switches the sibling TransformDefinition to that config's
 * attractor set once the target has differed for the config's grace period. A switch to a set
 * clears every pushed set before pushing the new one, and disabling forces a switch back to no
 * config.
 */
using System;
using System.Collections.Generic;
using Discord;
using UnityEngine;

public class TransformByBubbleCount : PlayerSpecificMonoBehaviour
{
	public List<TransformByBubbleCount.Config> m_Configs = new List<TransformByBubbleCount.Config>();

	private Avatar m_Avatar;

	private float m_GracePeriod = 0.1f;

	private float m_GraceTimer;

	private TransformByBubbleCount.Config m_CurrentCfg;

	private TransformDefinition m_XFormDef;

	private void Start()
	{
		if (BootLoader.Booted)
		{
			this.m_Avatar = base.GetComponentInParent<Avatar>();
			this.m_XFormDef = base.GetComponent<TransformDefinition>();
		}
	}

	private void OnDisable()
	{
		// Presetting the timer to the component's grace lets the null switch pass its check
		// immediately.
		this.m_GraceTimer = this.m_GracePeriod;
		this.OverrideIntoSet(null);
	}

	private void OverrideIntoSet(TransformByBubbleCount.Config switchToCfg)
	{
		// The timer grows only while the target differs from the current config and resets once
		// they match. At the default 0.1 s and 60 fps, a switch lands about seven frames after the
		// target changes.
		if (this.m_CurrentCfg != switchToCfg)
		{
			float requiredGrace = (switchToCfg != null) ? switchToCfg.m_GracePeriod : this.m_GracePeriod;
			if (this.m_GraceTimer >= requiredGrace)
			{
				if (this.m_XFormDef != null)
				{
					this.m_GraceTimer = 0f;
					if (switchToCfg != null)
					{
						if (switchToCfg.m_Set != null)
						{
							// Clearing leaves only the base set, so the new set sits directly
							// above it.
							this.m_XFormDef.ClearAttractorSets();
							if (this.m_XFormDef.PushAttractorSet(switchToCfg.m_Set))
							{
								this.m_CurrentCfg = switchToCfg;
							}
						}
						else if (this.m_CurrentCfg != null)
						{
							if (this.m_XFormDef.PopAttractorSet(this.m_CurrentCfg.m_Set))
							{
								this.m_CurrentCfg = null;
							}
						}
						else
						{
							// A config without a set is adopted without touching the stack.
							this.m_CurrentCfg = switchToCfg;
						}
					}
					else
					{
						if (this.m_CurrentCfg.m_Set != null)
						{
							this.m_XFormDef.PopAttractorSet(this.m_CurrentCfg.m_Set);
						}
						this.m_CurrentCfg = null;
					}
				}
			}
			else
			{
				this.m_GraceTimer += Time.deltaTime;
			}
		}
		else
		{
			this.m_GraceTimer = 0f;
		}
	}

	private void Update()
	{
		// While Dropping, selection pauses and the grace timer is frozen.
		if (this.m_Avatar && this.m_Avatar.State.Check(AvatarStateFlag.Dropping))
		{
			return;
		}
		TransformByBubbleCount.Config config = null;
		int bubbleCount = this.Player.Data.GetInt("CurrentBubbleCount");
		foreach (TransformByBubbleCount.Config current in this.m_Configs)
		{
			// The last qualifying entry wins. With thresholds 0, 10 and 20 and a count of 15, the
			// 10 entry is chosen.
			if (bubbleCount >= current.m_MinBubbles)
			{
				config = current;
			}
		}
		this.OverrideIntoSet(config);
	}

	[Serializable]
	public class Config
	{
		public GameObject m_Set;

		public int m_MinBubbles;

		public float m_GracePeriod = 0.1f;
	}
}
