using UnityEngine;
using Discord;

/// <summary>
/// Posts copies of music events while the music plays: positional ones on the responding object,
/// the rest on its own object, with the note and velocity set as "MidiNote"/"MidiVelocity" RTPCs
/// first. Made on first use through its own Instance (MusicSync.StartMusic); Singleton<GhostMusicSync>.Instance
/// only finds it. MusicSync throws it away with its music source.
/// </summary>
public class GhostMusicSync : Singleton<GhostMusicSync>
{
	bool m_Playing;

	public static new GhostMusicSync Instance
	{
		get
		{
			if (!Exists)
			{
				new GameObject("GhostMusicSync").AddComponent<GhostMusicSync>();
			}
			return Singleton<GhostMusicSync>.Instance;
		}
	}

	/// <summary>
	/// Returns whether the event was posted; nothing is posted while the music is stopped.
	/// offMeasure is taken for the callers and not used.
	/// </summary>
	public bool PostEvent(bool positional, string name, GameObject target, int note, int velocity, bool offMeasure)
	{
		if (!m_Playing || string.IsNullOrEmpty(name))
		{
			return false;
		}
		GameObject source = positional ? target : gameObject;
		if (note >= 0)
		{
			AkSoundEngine.SetRTPCValue("MidiNote", note, source);
		}
		if (velocity >= 0)
		{
			AkSoundEngine.SetRTPCValue("MidiVelocity", velocity, source);
		}
		return AkSoundEngine.PostEvent(name, source) != 0;
	}

	public void PlayMusic()
	{
		m_Playing = true;
	}

	public void StopMusic()
	{
		m_Playing = false;
	}

	/// <summary>
	/// Gone at once, so a MusicSync starting its music in the same frame makes a new ghost
	/// instead of playing on this one.
	/// </summary>
	public void Destroy()
	{
		m_Playing = false;
		Object.DestroyImmediate(gameObject);
	}
}
