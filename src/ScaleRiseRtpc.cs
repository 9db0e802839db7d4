/*
 * Turns a continuous value into a stepped note number for a sound object's RTPC, using the scale
 * whose chord matches the current "Chordchanges" state. Initialise parses each ScaleRise into
 * lists of note offsets. Major and minor entries shift a fixed interval table by the first listed
 * note minus the root. Custom entries parse their semicolon-separated up and down lists. Update
 * normalises the value into the min to max range, picks a scale index and sends that note, so
 * Initialise must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Discord;

class ScaleRiseRtpc
{
    private string m_rtpcName;
    private SoundObject m_soundObject;
    private float m_minValue;
    private float m_maxValue;
    private float m_lastValue;
    private List<ScaleRise> m_notes = new List<ScaleRise>();
    public static bool m_PrintArpNote = false;

    public ScaleRiseRtpc()
    {
        m_rtpcName = string.Empty;
    }

	/// <summary>
	/// Each table holds 21 semitone offsets that repeat their pattern every 12, up to 60.
	/// </summary>
	List<int> majorNotes = new List<int>{0,4,7,9,12,16,19,21,24,28,31,33,36,40,43,45,48,52,55,57,60};//from d to d
    List<int> minorNotes = new List<int>{0,3,7,8,12,15,19,20,24,27,31,32,36,39,43,44,48,51,55,56,60};//from d to d


    //you can break down an entire song into Scales - this class is so general it can be appled to alot of different things somtimes. Its great for tracking music stuff,
    //assignin midi to rtpc's that make sense.
    //delimited with ;
    public void Initialise(string rtpcName, SoundObject soundObject, float minValue, float maxValue, List<ScaleRise> notes)
    {
        // Get Params
        m_rtpcName = rtpcName;
        m_soundObject = soundObject;
        m_minValue = minValue;
        m_maxValue = maxValue;
        m_notes = notes;
	    foreach (ScaleRise n in m_notes)
		{
	        n.m_scale = new List<int>();
	        string[] realNotes = n.m_Notes.Split(';');
            int realRootNote = -1;
            // m_iRootNote is always filled from the name conversion, while realRootNote uses a
            // numeric parse first and only falls back to the name.
            n.m_iRootNote = StingerPulseInfo.MidiNoteNameToNoteNumber(n.m_RootNote);
            bool parsedAsNumber = int.TryParse(n.m_RootNote, out realRootNote);
            if (parsedAsNumber == false)
            {
                realRootNote = StingerPulseInfo.MidiNoteNameToNoteNumber(n.m_RootNote);
            }

	        if (n.m_Type == ScaleRise.ScaleRiseType.Minor)
	        {
                int realNoteBit = -1;
                parsedAsNumber = int.TryParse(realNotes[0], out realNoteBit);
                if (parsedAsNumber == false)
                {
                    realNoteBit = StingerPulseInfo.MidiNoteNameToNoteNumber(realNotes[0]);
                }

                // For example, a root of 50 and a first note of 52 give a difference of 2, so a
                // major scale starts 2, 6, 9, 11, and so on.
                int difference = realNoteBit - realRootNote;
				
				for(int i = 0; i < minorNotes.Count; i++)
				{
	                n.m_scale.Add(minorNotes[i] + difference);
				}
	        }
	        else if (n.m_Type == ScaleRise.ScaleRiseType.Major)
	        {
                int realNoteBit = -1;
                parsedAsNumber = int.TryParse(realNotes[0], out realNoteBit);
                if (parsedAsNumber == false)
                {
                    realNoteBit = StingerPulseInfo.MidiNoteNameToNoteNumber(realNotes[0]);
                }

                int difference = realNoteBit - realRootNote;
				
				for(int i = 0; i < majorNotes.Count; i++)
				{
	                n.m_scale.Add(majorNotes[i] + difference);
				}
	        }
	        else
	        {
	            foreach (string s in realNotes)
	            {
                    int realNoteBit = -1;
                    parsedAsNumber = int.TryParse(s, out realNoteBit);
                    // Numeric custom entries are kept as given offsets, while note names are
                    // converted and made relative to the root.
                    if (parsedAsNumber == false)
                    {
                        realNoteBit = StingerPulseInfo.MidiNoteNameToNoteNumber(s);
						realNoteBit -= realRootNote;
                    }
                    
                    n.m_scale.Add(realNoteBit);
	            }
				
				// Only custom entries build m_scaleDown, and Update reads it only for custom
				// entries.
				string[] realNotesDown = n.m_NotesDown.Split(';');
				n.m_scaleDown = new List<int>();
				
		        foreach (string s in realNotesDown)
		        {
                    int realNoteBit = -1;
                    parsedAsNumber = int.TryParse(s, out realNoteBit);
                    if (parsedAsNumber == false)
                    {
                        realNoteBit = StingerPulseInfo.MidiNoteNameToNoteNumber(s);
						realNoteBit -= realRootNote;
                    }
                    
                    n.m_scaleDown.Add(realNoteBit);
		        }
	        }
			// Width of one index band in 0..1. For a 21-note table this is 1/21, about 0.048.
			n.m_xFactor = 1.0f/n.m_scale.Count;
		}
    }
 
    public void StopAndFakeFade()
    {
        // Sends a fixed value of 100 to the RTPC, regardless of the current scale.
        m_soundObject.HandleFloatEvent(m_rtpcName, 100.0f, 0.0f);
    }

    public void Update(float value)
    {
        string chordName = Singleton<MusicSync>.Instance.GetState("Chordchanges");
        ScaleRise selectedNote = null;
        // The first case-insensitive chord match wins. With no match nothing is sent and
        // m_lastValue keeps its old value.
        foreach (ScaleRise n in m_notes)
        {
            if (n.m_Chord.Equals(chordName, StringComparison.OrdinalIgnoreCase))
            {
                selectedNote = n;
                break;
            }
        }
        if (selectedNote == null)
            return;

        float percentageDone = Mathf.Clamp01((value - m_minValue) / (m_maxValue - m_minValue));
        // For example, with a range of 0 to 10, a value of 5 gives 0.5, and 0.5 times 21 is 10.5,
        // so the index is 10. A value of 10 gives 21, which is clamped to 20.
        int idx = (int)(percentageDone / selectedNote.m_xFactor);
        idx = Mathf.Min(idx, selectedNote.m_scale.Count - 1);
        idx = Mathf.Max(idx, 0);

        float outValue = -1;


        // A falling value, compared with the last value sent, selects the reversed down list for
        // custom scales. For example, with 4 notes, index 1 becomes 3 minus 1, which is 2.
        if (value < m_lastValue && selectedNote.m_Type == ScaleRise.ScaleRiseType.Custom)
        {
            //were going down the scale
            idx = (selectedNote.m_scale.Count - 1) - idx; // reverse the index
            outValue = selectedNote.m_scaleDown[idx];
        }
        else
        {
            //we arent
            outValue = selectedNote.m_scale[idx];
        }
        
        if (m_PrintArpNote == true)
            Debug.LogError("       ArpNote: " + outValue, m_soundObject);

        m_soundObject.HandleFloatEvent(m_rtpcName, outValue, 0);
        m_lastValue = value;
    }


    /// <summary>
    /// These console commands toggle a static flag shared by every instance, which logs each sent
    /// note as an error.
    /// </summary>
    [CommandLine("PrintArpNote", "Print arp note", null)]
    public static void PrintArpNote()
    {
        m_PrintArpNote = true;
    }

    [CommandLine("StopPrintArpNote", "Print arp note", null)]
    public static void StopPrintArpNote()
    {
        m_PrintArpNote = false;
    }
}


/// <summary>
/// Serializable scale configuration. The NonSerialized fields are filled in by
/// ScaleRiseRtpc.Initialise.
/// </summary>
[Serializable]
public class ScaleRise
{
    public enum ScaleRiseType
    {
        Major,
        Minor,
        Custom,
    };
    
    public string m_RootNote = string.Empty;
    [NonSerialized] public int m_iRootNote;

    public ScaleRiseType m_Type;
	
    public string m_Chord = string.Empty;
    public string m_Notes = string.Empty;
    public string m_NotesDown = string.Empty;
	
	[NonSerialized] public float m_xFactor;

    [NonSerialized] public List<int> m_scale;
    [NonSerialized] public List<int> m_scaleDown;

}
