/*
 * Stores serialized settings for a MIDI pattern and finds the notes of its first non-empty track.
 */
using Discord;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MidiPattern
{
    [NonSerialized]
    public MidiInfo m_Info = null;

	public string m_instrument = null;
	public TextAsset m_Asset = null;
	public string m_PitchRtpc = null;
	public bool m_Quantise = true;
	[NonSerialized]
	public  string m_state = string.Empty;

    public List<MidiNoteData> GetNotes()
    {
        List<MidiNoteData> notes = null;
        foreach (MidiTrackData track in m_Info.m_Data.m_tracks)
        {
            notes = track.m_notes;
            // If all tracks are empty, the last track's empty list is returned. If there are no
            // tracks, the result is null.
            if (notes.Count > 0)
            {
                break; 
            }
        }
        return notes;
    }
}
