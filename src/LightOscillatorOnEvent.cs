/*
 * Copies a beat frequency and default amplitude onto the active child LightOscillators when an
 * event with the configured name arrives.
 */
using Discord;
using UnityEngine;

public class LightOscillatorOnEvent : EventReceiverMonoBehaviour
{
	[SerializeField] public string m_EventName = string.Empty;
	[SerializeField] public BeatQuantisation m_Frequency = BeatQuantisation.NumQuantisations;
	[SerializeField] public float m_Amplitude;

	private LightOscillator[] m_Oscillators;

	/// <summary>
	/// frequency and default amplitude of the child oscillators are set
	/// </summary>
	/// <param name="value">Value sent by event</param>
	public override void OnEvent(string value)
	{
		if (m_EventName == value)
		{
			if (m_Oscillators == null)
			{
				// Children, inactive ones included, are cached on the first matching event, so
				// oscillators added later are never changed.
				m_Oscillators = GetComponentsInChildren<LightOscillator>(true);
			}
			if (m_Oscillators != null)
			{
				int num = m_Oscillators.Length;
				for (int i = 0; i < num; i++)
				{
					if (m_Oscillators[i] && m_Oscillators[i].isActiveAndEnabled)
					{
						m_Oscillators[i].m_Frequency = m_Frequency;
						m_Oscillators[i].m_DefaultAmplitude = m_Amplitude;
					}
				}
			}
		}
	}
}
