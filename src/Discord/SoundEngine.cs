/*
 * Static front end that posts Wwise events through pooled SoundHandle objects and sets global
 * states, switches and RTPCs. Each Play call takes a handle from m_Pool, sets its event name and
 * registers ReclaimHandle for when playback stops, then positions and plays it. ReclaimHandle
 * clears the handle and pushes it back, so a returned handle is reused by later calls once it
 * stops. Play calls return null when no SoundEngine instance exists.
 */
using UnityEngine;
using Discord;

namespace Discord 
{
public class SoundEngine : DiscordSystem<SoundEngine>
{
    DPool<SoundHandle>  m_Pool = new DPool<SoundHandle>();

    static SoundHandle NewManagedHandle(string eventName) 
    {
        if (Exists)
        {
            SoundHandle newHandle = Instance.m_Pool.Pop();
            newHandle.EventName = eventName;
            // Clear sets m_CallOnComplete to null on reclaim, so this += leaves one registration
            // per use.
            newHandle.CallWhenPlayStops(Instance.ReclaimHandle);
            return newHandle;
        }
        return null;
    }

    // Interface
    public static SoundHandle PlayEvent2D(string eventName) 
    {
        SoundHandle newHandle = NewManagedHandle(eventName);
        if (newHandle != null)
        {
            newHandle.Play(Vector3.zero);
        }
        
        return newHandle;
    }

    public static SoundHandle PlayEventAtPoint(string eventName, Vector3 position) 
    {
        SoundHandle newHandle = NewManagedHandle(eventName);
        if (newHandle != null)
        {
            newHandle.Play(position);
        }
        
        return newHandle;
    }

    public static SoundHandle PlayEventAtPoint(string eventName, Vector3 position, Quaternion rotation) 
    {
        SoundHandle newHandle = NewManagedHandle(eventName);
        if (newHandle != null)
        {
            newHandle.Play(position, rotation);
        }
        
        return newHandle;
    }

    public static SoundHandle PlayEventAtPoint(string eventName, GameObject obj) 
    {
        SoundHandle newHandle = NewManagedHandle(eventName);
        if (newHandle != null)
        {
            // Copies the object's pose once; unlike PlayEventOnObject the sound does not follow
            // it.
            newHandle.PlayAtPosition(obj);
        }
        
        return newHandle;
    }
    
    public static SoundHandle PlayEventOnObject(string eventName, GameObject obj) 
    {
        SoundHandle newHandle = NewManagedHandle(eventName);
        if (newHandle != null)
        {
            newHandle.PlayAndTrack(obj);
        }
        
        return newHandle;
    }
    
    public static void SetState(string stateGroupName, string state) 
    {
        AkSoundEngine.SetState(stateGroupName, state);
    }
    
    public static void SetSwitch(string SwitchGroupName, string switchName, GameObject gameObject) 
    {
        AkSoundEngine.SetSwitch(SwitchGroupName, switchName, gameObject);
    }
    
    public static void SetRTPCValue(string RTPCName, float value, GameObject gameObject) 
    {
        AkSoundEngine.SetRTPCValue(RTPCName, value, gameObject);
    }
    
    public static void SetGlobalRTPC(string RTPCName, float value, float time) 
    {
        // Zero sets the value at once; otherwise time is a ramp in seconds, truncated to whole
        // milliseconds, so 0.25 gives 250 and 0.0015 gives 1. The null game object makes it
        // global.
        if (time == 0.0f)
        {
            AkSoundEngine.SetRTPCValue(RTPCName, value);
        }
        else 
        {
            // Must adjust time to move into milliseconds.
            int timeInMs = (int)(time * 1000.0f);
            AkSoundEngine.SetRTPCValue(RTPCName, value, null, timeInMs);
        }
    }

    public static uint GetCurrStateID(string stateGroupName) 
    {
        uint value = 0;
        AkSoundEngine.GetState(stateGroupName, out value);
        return value;
    }

    void ReclaimHandle(SoundHandle handle) 
    {
        // When OnStopPlaying calls this, Playing is already false, so Clear does not stop and only
        // drops the tracked object and callbacks.
        handle.Clear();
        m_Pool.Push(handle);
    }
}
}
