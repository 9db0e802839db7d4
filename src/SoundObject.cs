/*
 * Gives a GameObject one lazily created SoundHandle that tracks it and carries posted events and
 * RTPC values, releasing its temp source in OnDisable.
 */
using UnityEngine;
using Discord;

public class SoundObject : ExtendedMonoBehaviour 
{
	public string m_SoundName = "";

	SoundHandle m_Handle;

	public SoundHandle Handle {
		get {
			if (m_Handle == null)
			{
				m_Handle = new SoundHandle( transform.name );
				m_Handle.SetEnvironmentalAware(true);
				m_Handle.TrackObject(gameObject);
				m_Handle.Acquire(m_SoundName);
				// Callback type zero requests no end-of-event callback, so the source stays held
				// between events.
				m_Handle.SetReleaseSourceOnComplete(false);
			}
			return m_Handle;
		}
	}

	void OnDisable() 
	{
		if (m_Handle != null) 
		{
			m_Handle.Release();
			m_Handle = null;
		}
	}

	public virtual void HandleIntEvent(string name, int value, float time) 
	{
		Handle.SetRTPCValue(name, value, time);
	}

	public virtual void HandleFloatEvent(string name, float value, float time) 
	{
		Handle.SetRTPCValue(name, value, time);
	}

	public virtual void HandleEvent(string value) 
	{
		Handle.PostEvent(value);
	}
}
