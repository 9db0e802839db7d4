using UnityEngine;

namespace Discord 
{

/// <summary>
/// One sound event on a temporary source borrowed from AKTempSourceManager. The source is acquired
/// on play and, by default, released when the event ends.
/// </summary>
public class SoundHandle : DListNode<SoundHandle>
{
    /// <summary>
    /// Stop casts these values straight to AkCurveInterpolation, so their numbering must match that
    /// enum.
    /// </summary>
    public enum CurveInterpolation : int
    {
        CurveInterpolation_Log3 = 0,
        CurveInterpolation_Sine,
        CurveInterpolation_Log1,
        CurveInterpolation_InvSCurve,
        CurveInterpolation_Linear,
        CurveInterpolation_SCurve,
        CurveInterpolation_Exp1,
        CurveInterpolation_SineRecip,
        CurveInterpolation_Exp3,
        CurveInterpolation_LastFadeCurve = 8,	// Last fade curve
        CurveInterpolation_Constant = 9
    };

    /// <summary>
    /// Passed as a raw uint to PostEvent, so the bit values must stay as the sound engine expects.
    /// </summary>
    public enum CallbackType : int
    {
            EndOfEvent                  = 1 << 0, // Callback function is called when the event is finished playing. This is necessary for using event-specific callback functions.
            EndOfDynamicSequenceItem    = 1 << 1, // Callback function is called at the end of a dynamic sequence when the complete sequence is finished.
            Marker                      = 1 << 2, // Callback function is called when a wave file marker is encountered.
            Duration                    = 1 << 3, // Callback function is called once the length in time of the event is known.
            SpeakerVolumeMatrix         = 1 << 4, // Callback function is called each time a gameobject's speaker matrix is computed.
            Starvation                  = 1 << 5, // Callback function is called when a play command starves the playing pipeline.
            MusicPlaylistSelect         = 1 << 6, // Callback function is called when a Music Playlist container selects the next segment to play.
            MusicPlayStarted            = 1 << 7, // Callback function is called when a new Music segment started playing.
            
            MusicSyncBeat               = 1 << 8, // Callback function is called when a music synchronization "Beat" is reached
            MusicSyncBar                = 1 << 9, // Callback function is called at each music synchronization "Bar".
            MusicSyncEntry              = 1 << 10, // Callback function is called at each music synchronization "Entry cue" if any.
            MusicSyncExit               = 1 << 11, // Callback function is called at each music synchronization "Exit cue"
            MusicSyncGrid               = 1 << 12, // Callback function is called at each music synchronization "Grid cue".
            MusicSyncUserCue            = 1 << 13, // Callback function is called at each music synchronization "User cue".
            MusicSyncPoint              = 1 << 14, // Callback function is called when any synchronization point is reached.
            MusicSyncAll                = 0x7F00,    // All previous music sync bits.
            
            MidiEvent		            = 1 << 16,   // Callback function is called when a MIDI event is parsed

            CallbackBits                = 0xFFFFF, // Mask for all callback types.

            EnableGetSourcePlayPosition = 1 << 20, // Enables AK::SoundEngine::PlayingID to be appended to AkCallbackInfo structures. This is necessary for using AK::SoundEngine::GetSourcePlayPosition().
            EnableGetMusicPlayPosition = 1 << 21, // Enables identifiers to be appended to AkCallbackInfo structures. This is necessary for usage of AK::MusicEngine::GetPlayingSegmentInfo.
            EnableGetSourceStreamBuffering = 1 << 22, // Enables identifiers to be appended to AkCallbackInfo structures. This is necessary for usage of AK::SoundEngine::GetSourceStreamBuffering.

            Monitoring         		    = 1 << 29,   // Monitoring messages
            AudioSourceChange	        = 0x23000000, // source plugin has changed
            Bank                        = 1 << 30,   // Callback function is called when a bank is either loaded or unloaded.
            AudioInterruption	        = 0x22000000,
    };
	
	bool m_EnvironmentAware = true;
	/// <summary>
	/// EndOfEvent by default, so the engine's callback reaches OnStopPlaying, which releases the
	/// source and fires the completion delegates.
	/// </summary>
	uint m_Callbacktype = (uint)CallbackType.EndOfEvent;
	
	AKTempSource m_TempSource = null;

	object m_PlayCookie = null;

	GameObject m_TrackedObject = null;

 	string m_EventName;
 
	Vector3 m_Position;
	Quaternion m_Rotation;

	bool m_Playing = false;

	SoundHandleDelegate m_CallOnComplete = null;

	public SoundHandle() 
	{

	}

	public SoundHandle(string name) {
		m_EventName = name;
	}
    
    public bool Playing {
    	get {return m_Playing;}
    }

	public string EventName {
		set {m_EventName = value;}
		get {return m_EventName;}
	}

	// to restore to default state back to Pool
	public void Clear() 
	{
		if (m_Playing)
		{
			Stop();
		}
		m_TrackedObject = null;
		m_CallOnComplete = null;
	}

	/// <summary>
	/// Gets a source only if none is held. name is used only when the manager has to create a new
	/// GameObject. Returns false when the manager is not running.
	/// </summary>
	public bool Acquire(string name = "") 
	{
		if (m_TempSource == null)
		{
			m_TempSource = AKTempSourceManager.GetSource(m_EnvironmentAware, m_TrackedObject, name);
			m_PlayCookie = new object();
			UpdateTransform();
		}
		return m_TempSource != null;
	}
	
	public void Release() 
	{
		AKTempSourceManager.ReleaseSource(m_TempSource);
		m_TempSource = null;
		m_PlayCookie = null;
	}

	public void SetPosition(Vector3 pos) 
	{
		m_Position = pos;
		UpdateTransform();
	}
	public void SetRotation(Quaternion rot) 
	{
		m_Rotation = rot;
		UpdateTransform();
	}

	public void MatchTransform(Transform trans) 
	{
		m_Position = trans.position;
		m_Rotation = trans.rotation;
		UpdateTransform();
	}

	public void TrackObject(GameObject obj) 
	{
		if (obj != m_TrackedObject)
		{
			m_TrackedObject = obj;
			
			// A source that is already held is retargeted now. Otherwise the object is passed on
			// at the next Acquire.
			if (m_TempSource != null)
			{
				m_TempSource.TrackObject(m_TrackedObject);
			}
			if (m_TrackedObject != null)
			{
				// Snaps the stored pose to the object, so the emitter is placed correctly before
				// the manager's next Update.
				MatchTransform(m_TrackedObject.transform);
			}
		}
	}

	public void SetEnvironmentalAware(bool value) 
	{
		if (value != m_EnvironmentAware)
		{
			m_EnvironmentAware = value;
			if (m_TempSource != null)
			{
				m_TempSource.SetEnvironmentalAware(m_EnvironmentAware);
			}
		}
	}
	
	/// <summary>
	/// With false, no end-of-event callback is requested, so the source stays held until Release is
	/// called.
	/// </summary>
	public void SetReleaseSourceOnComplete(bool release) 
	{
		if (release)
		{
			m_Callbacktype = (uint)(CallbackType.EndOfEvent);
		}
		else 
		{
			m_Callbacktype = 0;
		}
	}

	public void CallWhenPlayStops(SoundHandleDelegate call) 
	{
		// Delegates add up rather than replace each other; Clear removes them all.
		m_CallOnComplete += call;
	}

	public void Play(Vector3 position) 
	{	
		SetPosition(position);
		Play();
	}
	
	public void Play(Vector3 position, Quaternion rotation) 
	{
		SetPosition(position);
		SetRotation(rotation);
		Play();
	}

	public void PlayAndTrack(GameObject obj) 
	{
		TrackObject(obj);
		Play();
	}
	
	public void PlayAtPosition(GameObject obj) 
	{
		MatchTransform(obj.transform);
		Play();
	}
	
	public void Play() 
	{
		// Does nothing while already playing, so Stop must come before a restart. PostEvent below
		// has no such check and can layer events.
		if (!m_Playing && Acquire())
		{
			UpdateTransform();
			AkSoundEngine.PostEvent(
			m_EventName, 
			m_TempSource.SourceObject,
			m_Callbacktype, 
			new AkCallbackManager.EventCallback(EventCallbackHandler),
			m_PlayCookie);
			m_Playing = true;
		}
	}

	public void PostEvent(string name) 
	{
		if (Acquire())
		{
			UpdateTransform();
			if (m_TempSource != null)
			{
				AkSoundEngine.PostEvent(
				name,
				m_TempSource.SourceObject,
				m_Callbacktype, 
				new AkCallbackManager.EventCallback(EventCallbackHandler),
				m_PlayCookie);
				m_Playing = true;
			}
		}
    }

	/// <summary>
	/// Stops only m_EventName; events posted by name through PostEvent are not covered. When not
	/// playing, this still releases the source and fires the delegates. If the stop fails, the
	/// handle stays playing and keeps its source.
	/// </summary>
	public void Stop(int transDurationMilliSecs = 0, CurveInterpolation curveInterpolation = CurveInterpolation.CurveInterpolation_Linear) 
	{
		if (m_Playing)
		{
			if(m_TempSource != null)
			{
				AKRESULT result = AkSoundEngine.ExecuteActionOnEvent(m_EventName, AkActionOnEventType.AkActionOnEventType_Stop, m_TempSource.SourceObject, transDurationMilliSecs, (AkCurveInterpolation)curveInterpolation);
				if (CheckResult(result, "Unable to Stop event!"))
				{
					OnStopPlaying();

				}
			}
		}
		else 
		{
			OnStopPlaying();
		}
	}

	public void SetSwitch(string switchName, string switchValue) 
	{
		if (m_TempSource != null)
		{
			AKRESULT result = AkSoundEngine.SetSwitch(switchName, switchValue, m_TempSource.SourceObject);
			CheckResult(result, "Unable to set State!");
		}
	}

	public void SetRTPCValue(string RTPCName, float value, float time) 
	{
		if (m_TempSource != null)
		{
			// Time is in seconds and is sent as milliseconds: 1.5 gives 1500. The value applies
			// only to this handle's source and is ignored while none is held.
			if (time == 0.0f)
			{
				AKRESULT result = AkSoundEngine.SetRTPCValue(RTPCName, value, m_TempSource.SourceObject);
				CheckResult(result, "Unable to set RTPC value!");
			}
			else 
			{
				// Must adjust time to move into milliseconds.
				int timeInMs = (int)(time * 1000.0f);
				AKRESULT result = AkSoundEngine.SetRTPCValue(RTPCName, value, m_TempSource.SourceObject, timeInMs);
				CheckResult(result, "Unable to set RTPC value!");
			}
		}
	}

	void UpdateTransform() 
	{
		if (m_TempSource != null)
		{
			m_TempSource.SetPosRot(m_Position, m_Rotation);
		}
	}

	/// <summary>
	/// The source is released and m_Playing cleared before the delegates run. SoundEngine's reclaim
	/// calls Clear, which would otherwise call Stop again.
	/// </summary>
	void OnStopPlaying() 
	{
		Release();
		m_Playing = false;
		if (m_CallOnComplete != null)
		{
			m_CallOnComplete(this);
		}
	}

	void EventCallbackHandler(object in_cookie, AkCallbackType in_type, object in_info)
	{
		// Only end-of-event callbacks end playback; other callback types are ignored.
		if (in_type == AkCallbackType.AK_EndOfEvent && this != null && in_cookie == m_PlayCookie)
		{
			OnStopPlaying();
		}
	}

	bool CheckResult(AKRESULT result, string error) 
	{
		if (result != AKRESULT.AK_Success)
		{
		}
		// True only for AK_Success.
		return result == AKRESULT.AK_Success;
	}
}
}
