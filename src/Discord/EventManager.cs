/*
 * Keeps named events for each GameObject on the EventManager singleton. Listeners register under
 * an event name and a subject, and invoking that name and subject runs only the listeners
 * registered for that exact pair. Listen creates the inner maps when they are first needed. Ignore
 * and Invoke do nothing if the singleton does not exist or the pair was never registered.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.Events;

namespace Discord
{
	public class EventManager : DiscordSystem<EventManager>
	{
		private class ObjectDictionary
		{
			public Dictionary<GameObject, UnityEvent> m_EventDictionary = new Dictionary<GameObject, UnityEvent>();
		}
		/// <summary>
		/// Two-level lookup from event name to ObjectDictionary, then from subject GameObject to
		/// its UnityEvent. Entries are never removed, so a UnityEvent with no listeners left stays
		/// in place.
		/// </summary>
		private Dictionary<string, ObjectDictionary> m_EventDictionary = new Dictionary<string, ObjectDictionary>();
		
		public static void Listen(string eventName, GameObject subject, UnityAction listener)
		{
			ObjectDictionary objectDictionary = null;
			if (!Singleton<EventManager>.Instance.m_EventDictionary.TryGetValue(eventName, out objectDictionary))
			{
				objectDictionary = new ObjectDictionary();
				Singleton<EventManager>.Instance.m_EventDictionary.Add(eventName, objectDictionary);
			}

			UnityEvent thisEvent = null;
			if (!objectDictionary.m_EventDictionary.TryGetValue(subject, out thisEvent))
			{
				thisEvent = new UnityEvent();
				objectDictionary.m_EventDictionary.Add(subject, thisEvent);
			}

			thisEvent.AddListener(listener);
		}
		
		public static void Ignore(string eventName, GameObject subject, UnityAction listener)
		{
			ObjectDictionary objectDictionary = null;
			// Exists is checked first, so when no manager exists the call returns without going
			// through Instance.
			if (Singleton<EventManager>.Exists && Singleton<EventManager>.Instance.m_EventDictionary.TryGetValue(eventName, out objectDictionary))
			{
				UnityEvent thisEvent = null;
				if (objectDictionary.m_EventDictionary.TryGetValue(subject, out thisEvent))
				{
					thisEvent.RemoveListener(listener);
				}
			}
		}

		public static void Invoke(string eventName, GameObject subject)
		{
			ObjectDictionary objectDictionary = null;
			if (Singleton<EventManager>.Exists && Singleton<EventManager>.Instance.m_EventDictionary.TryGetValue(eventName, out objectDictionary))
			{
				UnityEvent thisEvent = null;
				if (objectDictionary.m_EventDictionary.TryGetValue(subject, out thisEvent))
				{
					thisEvent.Invoke();
				}
			}
		}
	}
}
