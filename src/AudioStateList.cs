/*
 * Applies a list of audio instructions once MusicSync exists. Switches are set on this object,
 * States are set globally, and RTPCs are set globally from a number parsed out of the name field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Discord;

[Serializable]
public class AudioInstruction
{
    public enum Type
    {
        State,
        Switch,
        Rtpc
    }
    public Type m_Type = Type.State; //if type == rtpc, m_Name holds the float value
    public string m_Group = string.Empty;
    public string m_Name = string.Empty;
}

public class AudioStateList : MonoBehaviour
{
    public List<AudioInstruction> m_Instructions = new List<AudioInstruction>();
    
    void Start()
    {
        // Instructions are applied only once the MusicSync singleton exists, so they wait for it
        // instead of running in Start.
        Singleton<MusicSync>.CallWhenInstanced(AudioStateList_MusicSyncStart);
    }

    private void AudioStateList_MusicSyncStart()
    {
        foreach (AudioInstruction inst in m_Instructions)
        {
            if (inst.m_Type == AudioInstruction.Type.Switch)
            {
                // A switch is scoped to this game object, while a state is global.
                SoundEngine.SetSwitch(inst.m_Group, inst.m_Name, gameObject);
            }
            else if (inst.m_Type == AudioInstruction.Type.State)
            {
                SoundEngine.SetState(inst.m_Group, inst.m_Name);
            }
            else if (inst.m_Type == AudioInstruction.Type.Rtpc)
            {
                float v = 0f;
                // The invariant culture makes "0.5" parse the same on every locale. If parsing
                // fails, v is 0 and the RTPC is still set, to 0.
                float.TryParse(inst.m_Name, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
                SoundEngine.SetGlobalRTPC(inst.m_Group, v, 0f);
            }
        }
    }
}
