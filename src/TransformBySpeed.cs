/*
 * Picks an attractor set by avatar speed. Update takes the last Config whose m_MinSpeed is at or
 * below the avatar's Speed, and OverrideIntoSet switches the sibling TransformDefinition once the
 * grace period has passed. Unlike clearing, a switch pushes the new set and then pops this
 * component's previous one, so sets pushed by other components stay in the stack. Selection pauses
 * while the avatar is Attracting or Dropping, and disabling forces a switch back to no config.
 */
using System;
using System.Collections.Generic;
using Discord;
using UnityEngine;

public class TransformBySpeed : MonoBehaviour
{
	public List<TransformBySpeed.Config> m_Configs = new List<TransformBySpeed.Config>();

	private Avatar m_Avatar;

	private float m_GracePeriod = 0.1f;

	private float m_GraceTimer;

	private TransformBySpeed.Config m_CurrentCfg;

	private void Start()
	{
		this.m_Avatar = base.GetComponentInParent<Avatar>();
	}

	private void OnDisable()
	{
		// Presetting the timer to the component's grace lets the null switch pass at once.
		this.m_GraceTimer = this.m_GracePeriod;
		this.OverrideIntoSet(null);
	}

	private void OverrideIntoSet(TransformBySpeed.Config switchToCfg)
	{
		if (this.m_CurrentCfg != switchToCfg)
		{
			float requiredGrace = (switchToCfg != null) ? switchToCfg.m_GracePeriod : this.m_GracePeriod;
			if (this.m_GraceTimer >= requiredGrace)
			{
				// The definition is looked up on every switch. If it is absent nothing changes,
				// and the timer keeps its value.
				TransformDefinition transformDefinition = base.GetComponent<TransformDefinition>();
				if (transformDefinition != null)
				{
					this.m_GraceTimer = 0f;
					if (switchToCfg != null)
					{
						if (switchToCfg.m_Set != null)
						{
							// Pushes on top without clearing, so sets pushed by others stay beneath it;
							// its own previous set is popped from under the new one.
							if (transformDefinition.PushAttractorSet(switchToCfg.m_Set))
							{
								if (this.m_CurrentCfg != null && this.m_CurrentCfg.m_Set != null)
								{
									// Pop removes the topmost match. If both configs share one set
									// object, it takes the copy just pushed and the stack ends as
									// it was.
									transformDefinition.PopAttractorSet(this.m_CurrentCfg.m_Set);
								}
								this.m_CurrentCfg = switchToCfg;
							}
						}
						else if (this.m_CurrentCfg != null)
						{
							if (transformDefinition.PopAttractorSet(this.m_CurrentCfg.m_Set))
							{
								this.m_CurrentCfg = null;
							}
						}
						else
						{
							this.m_CurrentCfg = switchToCfg;
						}
					}
					else
					{
						// The current config is non-null here because it differs from the null
						// target.
						if (this.m_CurrentCfg.m_Set != null)
						{
							transformDefinition.PopAttractorSet(this.m_CurrentCfg.m_Set);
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
		if (this.m_Avatar && (this.m_Avatar.State.Check(AvatarStateFlag.Attracting) || this.m_Avatar.State.Check(AvatarStateFlag.Dropping)))
		{
			return;
		}
		TransformBySpeed.Config config = null;
		foreach (TransformBySpeed.Config current in this.m_Configs)
		{
			// With minimum speeds 0, 5 and 12 and a speed of 7, the 5 entry is chosen because
			// later matches overwrite earlier ones.
			if (this.m_Avatar.Speed >= current.m_MinSpeed)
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

		public float m_MinSpeed;

		public float m_GracePeriod = 0.1f;
	}
}
