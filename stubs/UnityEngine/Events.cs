// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates, UnityEvent with runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Listeners are called in the order added; runtime listeners are not copied by Instantiate.</summary>
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in m_Listeners.ToArray())
				call();
		}
	}
}
