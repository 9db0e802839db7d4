/*
 * Maps named game events to lists of sound actions set up in the inspector: each entry plays an
 * event at, on or without an object, sets a Wwise state, or hands the event to MusicSync. OnEvent
 * looks up the set for an incoming name and triggers it, sending Play and PlayAndTrack through a
 * SoundObject on the same GameObject when one was found. The editor reads the entries as flat
 * SoundEventGenInfo records and rebuilds the dictionary from them.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundEventGenInfo
{
	public string m_SoundEvent = null;
	public string m_GameEvent = null;
	public string m_Group = null;
	public SoundEventGen.GenType m_Type;
	public int m_GEventIndex = 0;
}

[Serializable]
public class SoundEventGen
{
	public enum GenType { Play, Play2D, PlayAndTrack, SetState, PlayOnMusicObject };
	public string m_SoundEvent = null;
	public string m_Group = null;
	public GenType m_Type = GenType.PlayAndTrack;

	public void Trigger(GameObject obj) 
	{
		switch (m_Type)
		{
		case GenType.Play:
			// Uses the object's pose at this moment; the sound does not follow it.
			SoundEngine.PlayEventAtPoint(m_SoundEvent, obj);
			break;
		case GenType.Play2D:
			SoundEngine.PlayEvent2D(m_SoundEvent);
			break;
		case GenType.PlayAndTrack:
			SoundEngine.PlayEventOnObject(m_SoundEvent, obj);
			break;
		case GenType.SetState:
			// Here m_Group is the state group and m_SoundEvent the state name.
			SoundEngine.SetState(m_Group, m_SoundEvent);
			break;
		case GenType.PlayOnMusicObject:
			MusicSync.Instance.PlayEvent(m_SoundEvent);
			break;
		}
	}
}

[Serializable]
public class SoundEventGenSet
{
	public List<SoundEventGen> m_Gens = new List<SoundEventGen>();

	public void Trigger(GameObject obj) 
	{
		int count = m_Gens.Count;
		for (int i = 0; i < count; ++i)
		{
			m_Gens[i].Trigger(obj);
		}
	}
}

[Serializable]
public class SoundEventGenDictionary : ValueDictionary<SoundEventGenSet> {

}

public class SoundEventGenerator : EventReceiverMonoBehaviour
{
	SoundObject m_LocalSoundObject;
	public SoundEventGenDictionary m_Handlers = new SoundEventGenDictionary();

	void OnEnable()  
	{
		// Before boot the lookup is skipped and m_LocalSoundObject keeps its current value.
		if (BootLoader.Booted)
		{
			m_LocalSoundObject = GetComponent<SoundObject>();
		}
	}

	public override void OnEvent(string value) 
	{
		// With a SoundObject present, Play and PlayAndTrack entries are posted as events on its
		// handle; the other types keep their own path.
		if (m_LocalSoundObject != null)
		{
			SoundEventGenSet gen = m_Handlers[value];
			// A name with no configured set gives null and is ignored.
			if (gen != null)
			{
				foreach (SoundEventGen listen in gen.m_Gens)
				{
					if (listen.m_Type == SoundEventGen.GenType.Play || listen.m_Type == SoundEventGen.GenType.PlayAndTrack)
						m_LocalSoundObject.HandleEvent(listen.m_SoundEvent);
					else
						listen.Trigger(gameObject);
				}
			}
		}
		else 
		{
			SoundEventGenSet gen = m_Handlers[value];
			if (gen != null)
			{
				gen.Trigger(this.gameObject);
			}
		}
	}

	void AddEventGen( SoundEventGenInfo info )
	{
		// Entries missing the sound event or the game event are dropped; gens for the same game
		// event append to one set in input order.
		if (string.IsNullOrEmpty(info.m_SoundEvent) == false && string.IsNullOrEmpty(info.m_GameEvent) == false)
		{
			SoundEventGenSet set = m_Handlers[info.m_GameEvent];
			if (set == null)
			{
				set = new SoundEventGenSet();
				m_Handlers[info.m_GameEvent] = set;
			}
			SoundEventGen gen = new SoundEventGen();
			gen.m_Group = info.m_Group;
			gen.m_SoundEvent = info.m_SoundEvent;
			gen.m_Type = info.m_Type;
			set.m_Gens.Add(gen);
		}
	}

	// Editor Functions
	public void GetEventGenInfo(IList<SoundEventGenInfo> target)
	{
		target.Clear();
		// A game event with two gens yields two records sharing that key.
		foreach (KeyValuePair<string, SoundEventGenSet> outer in m_Handlers.Data)
		{
			foreach (SoundEventGen inner in outer.Value.m_Gens)
			{
				SoundEventGenInfo Info = new SoundEventGenInfo();
				Info.m_Group = inner.m_Group;
				Info.m_SoundEvent = inner.m_SoundEvent;
				Info.m_Type = inner.m_Type;
				Info.m_GameEvent = outer.Key;
				target.Add(Info);
			}
		}
	}

	public void SetEventGenFromInfo(IList<SoundEventGenInfo> source)
	{
		m_Handlers.Clear();
		foreach (SoundEventGenInfo Info in source)
		{
			AddEventGen(Info);
		}
	}

}
