/*
 * Watches player stats and grants a status or completes a club action when a stat crosses a rule's
 * threshold. On enable after boot, a coroutine builds one Subject per Rule and can zero each
 * rule's stat. It then polls player 0's data between waits from YieldUtils.Seconds(0.2f, 0.3f).
 * Each Subject remembers whether its rule held and acts only when that changes. A permanent rule
 * leaves the polling list once met, the loop ends when the list is empty, and disabling stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Discord;
using UnityEngine;

public class StatusGiver : MonoBehaviour
{
	public List<StatusGiver.Subject> m_Subjects = new List<StatusGiver.Subject>();

	public List<StatusGiver.Rule> m_Rules = new List<StatusGiver.Rule>();

	private void OnEnable()
	{
		if (BootLoader.Booted)
		{
			base.StartCoroutine(this.OccasionalUpdate_StatusGiver());
		}
	}

	private void OnDisable()
	{
		base.StopAllCoroutines();
	}

	public IEnumerator OccasionalUpdate_StatusGiver()
	{
		// Subjects are rebuilt from the rules on each enable, so every m_Active flag restarts as
		// false.
		this.m_Subjects.Clear();
		int numRules = this.m_Rules.Count;
		for (int i = 0; i < numRules; i++)
		{
			StatusGiver.Rule rule = this.m_Rules[i];
			this.m_Subjects.Add(new StatusGiver.Subject(rule));
			// The float and int forms are checked and reset separately because the stat may be
			// stored as either type.
			if (rule.m_ResetOnAwake && !string.IsNullOrEmpty(rule.m_Stat))
			{
				if (BubblesGame.GetPlayerDataFloat(rule.m_Stat) != 0f)
				{
					BubblesGame.SetPlayerDataValue(rule.m_Stat, 0f);
				}
				if (BubblesGame.GetPlayerDataInt(rule.m_Stat) != 0)
				{
					BubblesGame.SetPlayerDataValue(rule.m_Stat, 0);
				}
			}
		}
		// With no rules the loop never runs. Without player 0 the count is not refreshed and the
		// loop keeps waiting.
		int totalSubjects = numRules;
		while (totalSubjects > 0)
		{
			PlayerSession player = PlayerSessionManager.GetPlayer(0);
			if (player != null)
			{
				PlayerData playerData = player.Data;
				// The count is taken before removals, so after every subject is dropped the loop
				// exits only on the following pass.
				totalSubjects = this.m_Subjects.Count;
				// Iterating backwards keeps RemoveAt from skipping the next subject.
				for (int j = totalSubjects - 1; j >= 0; j--)
				{
					if (!this.m_Subjects[j].Evaluate(playerData))
					{
						this.m_Subjects.RemoveAt(j);
					}
				}
			}
			yield return YieldUtils.Seconds(0.2f, 0.3f);
		}
	}

	[Serializable]
	public class Rule
	{
		public string m_Status;

		public string m_Stat;

		public StatusGiver.Comparison m_Comparison;

		public float m_Value = 1f;

		public string m_ActionId;

		public bool m_Permanent = true;

		public PlayerData.StatusLifetime m_Lifetime = PlayerData.StatusLifetime.Limbo;

		public bool m_ResetOnAwake;

		public bool Evaluate(float value)
		{
			StatusGiver.Comparison comparison = this.m_Comparison;
			if (comparison != StatusGiver.Comparison.Greater)
			{
				// Both comparisons are strict. With m_Value 1, Greater passes at 2 but fails at 1,
				// and a value of exactly 1 fails either way.
				return comparison == StatusGiver.Comparison.Lesser && value < this.m_Value;
			}
			return value > this.m_Value;
		}
	}

	public class Subject
	{
		public bool m_Active;

		public StatusGiver.Rule m_Rule;

		public Subject(StatusGiver.Rule rule)
		{
			this.m_Rule = rule;
		}

		public bool Evaluate(PlayerData data)
		{
			// The int form is preferred when it exists; otherwise GetFloat is read.
			float statValue = 0f;
			if (data.ContainsInt(this.m_Rule.m_Stat))
			{
				statValue = (float)data.GetInt(this.m_Rule.m_Stat);
			}
			else
			{
				statValue = data.GetFloat(this.m_Rule.m_Stat);
			}
			bool ruleMet = this.m_Rule.Evaluate(statValue);
			if (ruleMet != this.m_Active)
			{
				if (ruleMet)
				{
					if (!string.IsNullOrEmpty(this.m_Rule.m_Status))
					{
						data.AddStatus(this.m_Rule.m_Status, this.m_Rule.m_Lifetime);
					}
					if (!string.IsNullOrEmpty(this.m_Rule.m_ActionId))
					{
						ClubActions.CompleteAction(this.m_Rule.m_ActionId);
					}
				}
				else if (!this.m_Rule.m_Permanent && this.m_Rule.m_Lifetime != PlayerData.StatusLifetime.Limbo && !string.IsNullOrEmpty(this.m_Rule.m_Status))
				{
					// On the falling edge the status is removed only for non-permanent rules whose
					// lifetime is not Limbo. With the defaults (Limbo lifetime), nothing is
					// removed.
					data.RemoveStatus(this.m_Rule.m_Status);
				}
				this.m_Active = ruleMet;
			}
			// Returning false drops the subject from polling, which happens only for a permanent
			// rule that is active.
			return !this.m_Rule.m_Permanent || !this.m_Active;
		}
	}

	public enum Comparison
	{
		Greater,
		Lesser
	}
}
