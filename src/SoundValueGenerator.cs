/*
 * Maps named game value events to lists of RTPC updates: each entry sets an RTPC either on the
 * SoundObject attached to the same GameObject or globally through SoundEngine, using its m_Time as
 * a ramp in seconds. Int and float events share one path, with ints widened to float. The editor
 * reads entries as flat SoundValueGenInfo records and rebuilds the dictionary from them.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundValueGenInfo
{
	public string m_Name = null;
	public string m_GameEvent = null;
	public SoundValueGen.GenType m_Type;
	public int m_GEventIndex = 0;
	public float m_Time = 0.0f;
}

[Serializable]
public class SoundValueGen
{
	public enum GenType { LocalRTPC, GlobalPTPC };
	public string m_Name = null;
	public GenType m_Type = GenType.LocalRTPC;
	public float m_Time = 0.0f;

	public void Trigger(GameObject obj, float value, SoundObject localSound) 
	{
		switch (m_Type)
		{
		case GenType.LocalRTPC:
			// Without a SoundObject on this GameObject, local RTPC entries are skipped.
			if (localSound != null)
			{
				localSound.HandleFloatEvent(m_Name, value, m_Time);
			}
			break;
		case GenType.GlobalPTPC:
			// An m_Time of zero sets the value at once; otherwise SetGlobalRTPC ramps over it, so
			// 0.5 gives 500 ms.
			SoundEngine.SetGlobalRTPC(m_Name, value, m_Time);
			break;

		}
	}
}

[Serializable]
public class SoundValueGenSet
{
	public List<SoundValueGen> m_Gens = new List<SoundValueGen>();

	public void Trigger(GameObject obj, float value, SoundObject localSound) 
	{
		int count = m_Gens.Count;
		for (int i = 0; i < count; ++i)
		{
			m_Gens[i].Trigger(obj, value, localSound);
		}
	}
}

[Serializable]
public class SoundValueGenDictionary : ValueDictionary<SoundValueGenSet> {

}

public class SoundValueGenerator : ValueReceiverMonoBehaviour
{
	SoundObject m_LocalSoundObject;
	public SoundValueGenDictionary m_Handlers = new SoundValueGenDictionary();

	void OnEnable() 
	{
		m_LocalSoundObject = GetComponent<SoundObject>();
	}

	public override void OnIntEvent(string ev, int value) 
	{
		SoundValueGenSet gen = m_Handlers[ev];
		if (gen != null)
		{
			gen.Trigger(gameObject, value, m_LocalSoundObject);
		}
	}
	
	public override void OnFloatEvent(string ev, float value) 
	{
		SoundValueGenSet gen = m_Handlers[ev];
		if (gen != null)
		{
			gen.Trigger(gameObject, value, m_LocalSoundObject);
		}
	}

	void AddValueGen( SoundValueGenInfo info )
	{
		// Entries without an RTPC name or game event name are dropped; the rest append to the set
		// for their game event.
		if (string.IsNullOrEmpty(info.m_Name) == false && string.IsNullOrEmpty(info.m_GameEvent) == false)
		{
			SoundValueGenSet set = m_Handlers[info.m_GameEvent];
			if (set == null)
			{
				set = new SoundValueGenSet();
				m_Handlers[info.m_GameEvent] = set;
			}
			SoundValueGen gen = new SoundValueGen();
			gen.m_Name = info.m_Name;
			gen.m_Type = info.m_Type;
			gen.m_Time = info.m_Time;
			set.m_Gens.Add(gen);
		}
	}

	// Editor Functions
	public void GetValueGenInfo(IList<SoundValueGenInfo> target)
	{
		target.Clear();
		foreach (KeyValuePair<string, SoundValueGenSet> outer in m_Handlers.Data)
		{
			foreach (SoundValueGen inner in outer.Value.m_Gens)
			{
				SoundValueGenInfo Info = new SoundValueGenInfo();
				Info.m_Name = inner.m_Name;
				Info.m_Type = inner.m_Type;
				Info.m_GameEvent = outer.Key;
				Info.m_Time = inner.m_Time;
				target.Add(Info);
			}
		}
	}

	public void SetValueGenFromInfo(IList<SoundValueGenInfo> source)
	{
		// Clearing first makes the dictionary match source exactly, with no entries left from
		// earlier data.
		m_Handlers.Clear();
		foreach (SoundValueGenInfo Info in source)
		{
			AddValueGen(Info);
		}
	}

}
