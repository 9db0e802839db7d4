/*
 * Pools AKTempSource nodes across three lists: m_Pool holds free sources, m_Statics those at a
 * fixed pose, and m_Tracked those following a GameObject. GetSource pops or creates a source,
 * configures it and files it by whether it tracks; ReleaseSource unlinks it and returns it reset
 * to the pool. Update copies tracked poses each unpaused frame, and OnDisable destroys every
 * source once booted.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class AKTempSourceManager : DiscordSystem<AKTempSourceManager>
{
	DList<AKTempSource> 	m_Pool = new DList<AKTempSource>();
	DList<AKTempSource> 	m_Statics = new DList<AKTempSource>();
	DList<AKTempSource> 	m_Tracked = new DList<AKTempSource>();
	int m_NextID = 1;
	
    // Interface
	public static AKTempSource GetSource(bool enviroAware = true, GameObject trackedObject = null, string name = "") 
	{
		if (Exists)
		{
			AKTempSource newSource = Instance.Pop(name);
			newSource.TrackObject(trackedObject);
			newSource.SetEnvironmentalAware(enviroAware);
			if (trackedObject != null)
			{
				Instance.m_Tracked.InsertAtEnd(newSource);
			}
			else
			{
				Instance.m_Statics.InsertAtEnd(newSource);
			}
			return newSource;
		}
		return null;
	}
	
	public static void ReleaseSource(AKTempSource source) 
	{
		if (Exists && source != null)
		{
			// Unlinks the node and returns the source, reset, to m_Pool.
			source.Remove();
			Instance.Push(source);
		}
	}
	
	public static void UpdateTrackingMembership(AKTempSource source) 
	{
		if (Exists && source != null)
		{
			if (source.m_TrackedObject == null)
			{
				if (source.Parent != Instance.m_Statics)
				{
					Instance.m_Statics.InsertAtEnd(source);
				}
			}
			else
			{
				if (source.Parent != Instance.m_Tracked)
				{
					Instance.m_Tracked.InsertAtEnd(source);
				}
			}
		}
	}

	void Update() 
	{
		if (!PauseManager.IsGamePaused)
		{
			AKTempSource instT = m_Tracked.Root;
			AKTempSource next;
			while (instT != null)
			{
				// Read before the node may be inserted into m_Statics, so the walk does not follow
				// its links afterwards.
				next = instT.Next;
				if (!instT.ApplyTracking())
				{
					m_Statics.InsertAtEnd(instT);
				}
				instT = next;
			}
		}
	}
	
	public GameObject GetSourceFromTracked(GameObject tracked) 
	{
		foreach (AKTempSource obj in m_Tracked)
		{
			if (obj.m_TrackedObject == tracked) return obj.m_Source;
		}
		return null;
	}

	void DestroySources(DList<AKTempSource> src)
	{
		for (AKTempSource listItem = src.Root; listItem != null; listItem = listItem.Next) 
		{
			listItem.HandleDestroy();
		}
		// HandleDestroy leaves nodes linked, so the list is emptied in one step afterwards.
		src.RemoveAll();
	}

	void OnDisable()
	{
		if (BootLoader.Booted)
		{
			DestroySources(m_Tracked);
			DestroySources(m_Statics);
			DestroySources(m_Pool);
			m_NextID = 1;
		}
	}
	// Internal
	AKTempSource Create(string name) {
		GameObject obj = new GameObject();
		obj.name = name;
		obj.transform.SetParent(transform);
		AKTempSource result = new AKTempSource();
		result.Init(obj);
		return result;
	}

	AKTempSource Pop(string name) {
		AKTempSource result = m_Pool.Root;
		if (result == null)
		{
			// The name matters only when a new source is created; pooled ones keep theirs. With an
			// empty name and m_NextID 3 the object becomes TempAudio3 and the counter moves to 4.
			if (name == string.Empty)
			{
				name = "TempAudio" + m_NextID;
				++m_NextID;
			}
			result = Create(name);
		}
		result.Remove();
		return result;
	}
	
	void PushOnly(AKTempSource src) {
		if (src != null)
		{
			m_Pool.InsertAtEnd(src);
		}
	}
	
	void Push(AKTempSource src) {
		if (src != null)
		{
			src.Reset();
			m_Pool.InsertAtEnd(src);
		}
	}

}
