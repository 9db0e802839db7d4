/*
 * When a received event value equals m_EventName, activates one object and deactivates another.
 * Both object fields must be set for this to work.
 */
using UnityEngine;

using Discord;

public class TriggerOnGameEvent : EventReceiverMonoBehaviour
{
	public string m_EventName = null;

	public GameObject m_EnableOnEvent = null;
	public GameObject m_DisableOnEvent = null;
	
	public override void OnEvent(string value)
	{
		if (!string.IsNullOrEmpty(m_EventName) && m_EventName.Equals(value))
		{
			m_EnableOnEvent.SetActive(true);
			m_DisableOnEvent.SetActive(false);
		}
	}
}
