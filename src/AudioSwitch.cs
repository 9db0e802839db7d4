/*
 * Sets one switch or one state through MusicSync once its singleton exists. The kind is chosen by
 * the _type string.
 */
using System;
using UnityEngine;
using Discord;

public class AudioSwitch : MonoBehaviour
{
    public string _name = string.Empty;
    public string _group = string.Empty;
    public string _type = "Switch";	// or "State"

    private void Start()
    {
        Singleton<MusicSync>.CallWhenInstanced(AudioSwitch_MusicSyncStart);
    }

    private void AudioSwitch_MusicSyncStart()
    {
        // The comparison ignores case, so "state" also matches the State branch. Any other value
        // sets nothing.
        if (_type.Equals("Switch", StringComparison.CurrentCultureIgnoreCase))
        {
            Singleton<MusicSync>.Instance.SetSwitch(_group, _name, gameObject);
        }
        else if (_type.Equals("State", StringComparison.CurrentCultureIgnoreCase))
        {
            Singleton<MusicSync>.Instance.SetState(_group, _name, true);
        }
    }
}
