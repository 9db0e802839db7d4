// Stand-in for the Wwise sound engine's C# API: keeps posted events, RTPC, state and switch values; callbacks are raised by the host or a test.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every posted event is kept in PostedEvents with its flags, callback, cookie and a playing flag,
/// and triggers, states, switches and RTPC values go into public static collections for tests to
/// read. ExecuteActionOnEvent, StopPlayingID and StopAll stop events by clearing that flag, and
/// StopAll also counts its calls. RaiseCallback skips an event whose flag is off. Reset empties
/// everything and restarts playing ids at 1 between tests.
/// </summary>
public enum AKRESULT
{
	AK_Success = 1,
	AK_Fail = 2,
}

[System.Flags]
public enum AkCallbackType
{
	AK_EndOfEvent = 1 << 0,
	AK_MusicPlaylistSelect = 1 << 6,
	AK_MusicPlayStarted = 1 << 7,
	AK_MusicSyncBeat = 1 << 8,
	AK_MusicSyncBar = 1 << 9,
	AK_MusicSyncEntry = 1 << 10,
	AK_MusicSyncExit = 1 << 11,
	AK_MusicSyncGrid = 1 << 12,
	AK_MusicSyncUserCue = 1 << 13,
	AK_MusicSyncPoint = 1 << 14,
}

public enum AkActionOnEventType
{
	AkActionOnEventType_Stop = 0,
}

// Numbered as the project's SoundHandle.CurveInterpolation, which is cast to it.
public enum AkCurveInterpolation
{
	AkCurveInterpolation_Log3 = 0,
	AkCurveInterpolation_Sine = 1,
	AkCurveInterpolation_Log1 = 2,
	AkCurveInterpolation_InvSCurve = 3,
	AkCurveInterpolation_Linear = 4,
	AkCurveInterpolation_SCurve = 5,
	AkCurveInterpolation_Exp1 = 6,
	AkCurveInterpolation_SineRecip = 7,
	AkCurveInterpolation_Exp3 = 8,
	AkCurveInterpolation_Constant = 9,
}

public class AkSegmentInfo
{
	public float fBeatDuration;
	public float fBarDuration;
}

public static class AkCallbackManager
{
	public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

	public class AkMusicSyncCallbackInfo
	{
		public AkSegmentInfo segmentInfo = new AkSegmentInfo();
		public string pszUserCueName = "";
	}
}

// One PostEvent call as the stand-in keeps it.
public class AkPostedEvent
{
	public uint PlayingId;
	public string Name;
	public GameObject GameObject;
	public uint Flags;
	public AkCallbackManager.EventCallback Callback;
	public object Cookie;
	public bool IsPlaying = true;
}

public static class AkSoundEngine
{
	public static readonly List<AkPostedEvent> PostedEvents = new List<AkPostedEvent>();
	public static readonly List<string> PostedTriggers = new List<string>();
	public static readonly Dictionary<string, string> States = new Dictionary<string, string>();
	public static readonly Dictionary<(GameObject, string), string> Switches = new Dictionary<(GameObject, string), string>();
	public static readonly Dictionary<string, float> GlobalRTPCs = new Dictionary<string, float>();
	public static readonly Dictionary<(GameObject, string), float> ObjectRTPCs = new Dictionary<(GameObject, string), float>();
	public static int StopAllCount;
	static uint s_NextPlayingId = 1;

	/// <summary>
	/// Every event name gets a new id from a counter that starts at 1. The real engine instead
	/// returns 0 for an event it cannot post.
	/// </summary>
	public static uint PostEvent(string in_eventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
	{
		AkPostedEvent posted = new AkPostedEvent { PlayingId = s_NextPlayingId++, Name = in_eventName, GameObject = in_gameObjectID, Flags = in_uFlags, Callback = in_pfnCallback, Cookie = in_pCookie };
		PostedEvents.Add(posted);
		return posted.PlayingId;
	}

	public static uint PostEvent(string in_eventName, GameObject in_gameObjectID)
	{
		return PostEvent(in_eventName, in_gameObjectID, 0, null, null);
	}

	public static AKRESULT PostTrigger(string in_pszTrigger, GameObject in_gameObjectID)
	{
		PostedTriggers.Add(in_pszTrigger);
		return AKRESULT.AK_Success;
	}

	// Stop ends the playing instances of that event on that object; no end-of-event callback is sent.
	public static AKRESULT ExecuteActionOnEvent(string in_eventName, AkActionOnEventType in_ActionType, GameObject in_gameObjectID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
	{
		// The transition duration and fade curve are ignored, so matching instances stop at once;
		// the real engine fades the stop over that time.
		bool found = false;
		foreach (AkPostedEvent posted in PostedEvents)
		{
			if (posted.IsPlaying && posted.Name == in_eventName && (object)posted.GameObject == (object)in_gameObjectID)
			{
				posted.IsPlaying = false;
				found = true;
			}
		}
		return found ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
	}

	public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
	{
		Switches[(in_gameObjectID, in_pszSwitchGroup)] = in_pszSwitchState;
		return AKRESULT.AK_Success;
	}

	public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
	{
		States[in_pszStateGroup] = in_pszState;
		return AKRESULT.AK_Success;
	}

	// The state's id is the 32-bit FNV-1 hash of its lower-case name.
	public static AKRESULT GetState(string in_pszStateGroup, out uint out_rState)
	{
		out_rState = 0;
		if (!States.TryGetValue(in_pszStateGroup, out string state))
			return AKRESULT.AK_Fail;
		uint hash = 2166136261;
		foreach (char c in state.ToLowerInvariant())
			hash = (hash * 16777619) ^ (byte)c;
		out_rState = hash;
		return AKRESULT.AK_Success;
	}

	public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
	{
		GlobalRTPCs[in_pszRtpcName] = in_value;
		return AKRESULT.AK_Success;
	}

	// The ramp is not played out: the value is taken at once.
	public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID, int in_uValueChangeDuration = 0)
	{
		if (in_gameObjectID is null)
			return SetRTPCValue(in_pszRtpcName, in_value);
		ObjectRTPCs[(in_gameObjectID, in_pszRtpcName)] = in_value;
		return AKRESULT.AK_Success;
	}

	// io_rValueType: 1 global, 2 game object. The object's value when asked for and set, else the global one.
	public static AKRESULT GetRTPCValue(string in_pszRtpcName, GameObject in_gameObjectID, uint in_playingID, out float out_rValue, ref int io_rValueType)
	{
		if (io_rValueType == 2 && ObjectRTPCs.TryGetValue((in_gameObjectID, in_pszRtpcName), out out_rValue))
			return AKRESULT.AK_Success;
		if (GlobalRTPCs.TryGetValue(in_pszRtpcName, out out_rValue))
		{
			io_rValueType = 1;
			return AKRESULT.AK_Success;
		}
		return AKRESULT.AK_Fail;
	}

	public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration)
	{
		foreach (AkPostedEvent posted in PostedEvents)
			if (posted.PlayingId == in_playingID)
				posted.IsPlaying = false;
	}

	public static void StopAll()
	{
		StopAllCount++;
		foreach (AkPostedEvent posted in PostedEvents)
			posted.IsPlaying = false;
	}

	// Host/test side: sends a callback to the event posted with that playing id, if it asked for that type.
	// AK_EndOfEvent also ends the event. Returns whether a callback was called.
	public static bool RaiseCallback(uint playingId, AkCallbackType type, object info)
	{
		AkPostedEvent posted = PostedEvents.Find(e => e.PlayingId == playingId);
		if (posted == null || !posted.IsPlaying)
			return false;
		if (type == AkCallbackType.AK_EndOfEvent)
			posted.IsPlaying = false;
		if (posted.Callback == null || (posted.Flags & (uint)type) == 0)
			return false;
		posted.Callback(posted.Cookie, type, info);
		return true;
	}

	public static bool RaiseMusicCallback(uint playingId, AkCallbackType type, float beatDuration, float barDuration, string userCueName = "")
	{
		AkCallbackManager.AkMusicSyncCallbackInfo info = new AkCallbackManager.AkMusicSyncCallbackInfo { pszUserCueName = userCueName };
		info.segmentInfo.fBeatDuration = beatDuration;
		info.segmentInfo.fBarDuration = barDuration;
		return RaiseCallback(playingId, type, info);
	}

	public static void Reset()
	{
		PostedEvents.Clear();
		PostedTriggers.Clear();
		States.Clear();
		Switches.Clear();
		GlobalRTPCs.Clear();
		ObjectRTPCs.Clear();
		StopAllCount = 0;
		s_NextPlayingId = 1;
	}
}
