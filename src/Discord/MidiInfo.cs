/*
 * Holds a MIDI sequence parsed from JSON: tempos, then per track its notes, pitch events and one
 * StingerPulseInfo per note. Times sit on a grid where a bar is 1.6, a beat 0.4 and a measure 0.1,
 * so four beats make a bar and four measures a beat; PulseQuantiseTiming converts between a time
 * and bar, beat and measure. Each StingerPulseInfo compares a looping music time against its
 * trigger and response windows, answering before, inside or after and flagging only the first call
 * that lands inside.
 */
namespace Discord
{
	using System.Collections.Generic;
	using UnityEngine;

	public class MidiEventData
	{
		public float m_start;
		public float m_duration;
	}

	public class MidiNoteData : MidiEventData
	{
		public int	m_note;
		public int	m_velocity;
		public int	m_channel;

		/// <summary>
		/// -1 marks a note, velocity and channel not yet set; ParseFromJson fills them from each
		/// JSON note.
		/// </summary>
		public MidiNoteData()
		{
			m_note = -1;
			m_velocity = -1;
			m_channel = -1;
		}

		public MidiNoteData(MidiNoteData other)
		{
			m_note = other.m_note;
			m_velocity = other.m_velocity;
			m_channel = other.m_channel;
		}
	}

	public class MidiTempoData : MidiEventData
	{
		public float m_tempo;
	}
	
	public class PitchEventData
	{
		public float m_position;
		public float m_value;
	}
	
	public class MidiTrackData
	{
		public string m_name;
		public float m_length;

		public List<MidiNoteData> m_notes = new List<MidiNoteData>();
		public List<PitchEventData> m_pitchValues = new List<PitchEventData>();
		/// <summary>
		/// Filled by DeriveTriggerInfo with one entry per note, in m_notes order.
		/// </summary>
		public List<StingerPulseInfo> _triggers = new List<StingerPulseInfo>();
		/// <summary>
		/// Index GetNotes starts its scan from; it begins at 0 and GetNotes only ever lowers it.
		/// </summary>
		public int	  m_searchPos;
	  }

	public class MidiSequenceData
	{
		public string	m_name;
		public int		m_format;
		public float	m_length;
		public int		m_ticksPerBeat;
		
		public List<MidiTempoData>	m_tempos = new List<MidiTempoData>();
		public List<MidiTrackData>  m_tracks = new List<MidiTrackData>();
	  }

	/// <summary>
	/// Timing for one note: the expected response on the grid, audio and pre-response triggers set
	/// back from it, and window ends built from a start with AddEventTime(0.1, _barLength).
	/// </summary>
	public class StingerPulseInfo
	{
		public List<MusicPulseResponder> m_Responders = new List<MusicPulseResponder>();

		private MidiNoteData _note;
		public string _noteName = string.Empty;
		public int _iNote;
		public int _velocity;
		/// <summary>
		/// Stays -1 unless set by the copying constructor, which sets it before its AddEventTime.
		/// </summary>
		private int _barLength = -1;

		private PulseQuantiseTiming _triggerPreResponse;
		private PulseQuantiseTiming _triggerAudio;
		private PulseQuantiseTiming _triggerAudioChance;
		private PulseQuantiseTiming _expectedResponse;
		private PulseQuantiseTiming _playExpectedResponseChance;

		/// <summary>
		/// These flags hold StateCheck's in-window state from the previous poll, which the Should
		/// methods use to report only the change into the window.
		/// </summary>
		private bool _triggeredPreResponse;
		private bool _triggeredAudio;
		private bool _triggerOffMeasure = false;
		private bool _played;
		private string _instrumentName = string.Empty;

		public StingerPulseInfo()
		{
			Initialise();
		}

		public StingerPulseInfo(MidiNoteData note)
		{
			Initialise();
			_expectedResponse = new PulseQuantiseTiming(note);
			_playExpectedResponseChance = new PulseQuantiseTiming(_expectedResponse);
			_playExpectedResponseChance.AddEventTime(0.1f, _barLength);

			_noteName = MidiNoteNumberToKeyName(note.m_note);

			_note = new MidiNoteData(note);
			_iNote = note.m_note;
			_velocity = note.m_velocity;
		}

		/// <summary>
		/// Copies timing and note details but not the trigger offsets, off-measure flag or
		/// responders: Initialise gives fresh timings, the pre-response trigger stays default and
		/// m_Responders is a new empty list.
		/// </summary>
		public StingerPulseInfo(StingerPulseInfo other, int barLength)
		{
			Initialise();
			_barLength = barLength;
			_expectedResponse = new PulseQuantiseTiming(other._expectedResponse);
			_playExpectedResponseChance = new PulseQuantiseTiming(_expectedResponse);
			_playExpectedResponseChance.AddEventTime(0.1f, _barLength);

			_instrumentName = other._instrumentName;
			_note = new MidiNoteData(other._note);
			_iNote = other._iNote;
			_noteName = other._noteName;
			_velocity = other._velocity;
		}

		/// <summary>
		/// Snaps the expected response to the nearest half measure, wrapping the bar at numBars,
		/// and flags it off-measure when a half remains, e.g. measure 2.3 becomes 2.5 and sets the
		/// flag.
		/// </summary>
		public void Quantise(int numBars)
		{
			_expectedResponse.QuantiseToHalfMeasure(numBars);

			float fInt = (int)_expectedResponse.Measure;
			float fRem = _expectedResponse.Measure - fInt;
			if (fRem > 0.0f)
			{
				_triggerOffMeasure = true;
			}
		}

		/// <summary>
		/// The pre-response trigger is not created here; as a struct field it keeps its default
		/// until SetPreResponseTrigger.
		/// </summary>
		private void Initialise()
		{
			_note = new MidiNoteData();
			_triggerAudio = new PulseQuantiseTiming();
			_triggerAudioChance = new PulseQuantiseTiming();
			_expectedResponse = new PulseQuantiseTiming();
			_playExpectedResponseChance = new PulseQuantiseTiming();
		}

		/// <summary>
		/// The pre-response trigger is not shifted.
		/// </summary>
		public void AddEventTime(float eventTime)
		{
			_triggerAudio.AddEventTime(eventTime, _barLength);
			_triggerAudioChance.AddEventTime(eventTime, _barLength);
			_expectedResponse.AddEventTime(eventTime, _barLength);
			_playExpectedResponseChance.AddEventTime(eventTime, _barLength);
		}

		public void SetAudioTrigger(float measures)
		{
			// Subtract works from the expected response's EventTime, not its quantised fields;
			// off-measure responses go back an extra half measure, e.g. time 3.85 (bar 2, beat 1,
			// measure 2.5) with measures 2 gives bar 2, beat 1, measure 0, time 3.6.
			_triggerAudio = PulseQuantiseTiming.Subtract(_expectedResponse, ((measures + (_triggerOffMeasure ? 0.5f : 0.0f))), _barLength);
			_triggerAudioChance = new PulseQuantiseTiming(_triggerAudio);
			_triggerAudioChance.AddEventTime(0.1f, _barLength);
		}

		public void SetPreResponseTrigger(float measures)
		{
			_triggerPreResponse = PulseQuantiseTiming.Subtract(_expectedResponse, measures, _barLength);
		}

		public PulseQuantiseTiming TriggerPreResponse { get { return _triggerPreResponse; } }
		public bool TriggerOffMeasure { get { return _triggerOffMeasure; } }
		public bool TriggeredAudio { get { return _triggeredAudio; } set { _triggeredAudio = value; } }
		public bool TriggeredPreResponse { get { return _triggeredPreResponse; } set { _triggeredPreResponse = value; } }
		public string InstrumentName { get { return _instrumentName; } }
		public PulseQuantiseTiming TriggerAudio { get { return _triggerAudio; } }
		public PulseQuantiseTiming ExpectedResponse { get { return _expectedResponse; } }
		public MidiNoteData Note { get { return _note; } }

		public int ShouldTriggerPreResponse(float musicTime, ref bool trigger, int bars)
		{
			bool previousValue = _triggeredPreResponse;
			int result = StateCheck(ref _triggeredPreResponse, musicTime, _triggerPreResponse, _expectedResponse, bars);
			// True only on the call where the state moves into the window; later calls inside it
			// report false.
			trigger = previousValue ? false : _triggeredPreResponse;

			return result;
		}

		public int ShouldTriggerAudio(float musicTime, ref bool trigger, int bars)
		{
			bool previousValue = _triggeredAudio;
			int result = StateCheck(ref _triggeredAudio, musicTime, _triggerAudio, _triggerAudioChance, bars);
			trigger = previousValue ? false : _triggeredAudio;

			return result;
		}

		public int ShouldPlayResponse(float musicTime, ref bool play, int bars)
		{
			bool previousValue = _played;
			int result = StateCheck(ref _played, musicTime, _expectedResponse, _playExpectedResponseChance, bars);
			play = previousValue ? false : _played;

			return result;
		}

		/// <summary>
		/// Returns -1 before the window from qFirst to qSecond, 0 inside and 1 after, on a loop of
		/// bars * 1.6; an edge counts as passed when musicTime is up to half a loop after it or
		/// more than half a loop before it.
		/// </summary>
		public int StateCheck(ref bool trigger, float musicTime, PulseQuantiseTiming qFirst, PulseQuantiseTiming qSecond, int bars)
		{
			int result = -1;

			float loopLength = PulseQuantiseTiming.DeriveEventTime(bars, 0, 0);
			float window = loopLength * 0.5f;

			// An end earlier on the grid than the start means the window crosses the loop point,
			// so earlier times are moved up a loop.
			if (qSecond < qFirst)
			{
				// wrap
				if (musicTime < qSecond.EventTime)
					musicTime += loopLength;

				// qSecond is a by-value copy, so this shift lasts only for this call; wrap false
				// keeps the full loop added.
				qSecond.AddEventTime(loopLength, _barLength, false);
			}

			// Example with bars 4 (loop 6.4, half 3.2), start 1.6 and end 1.7: time 1.0 gives -1,
			// 1.65 gives 0, 1.8 gives 1, and 5.0, more than half a loop past the start, gives -1.
			bool beforeCheck = false;
			bool afterCheck = false;
			if (musicTime > qSecond.EventTime)
			{
				if (musicTime - qSecond.EventTime > window)
					afterCheck = false;
				else
					afterCheck = true;
			}
			else
			{
				if (qSecond.EventTime - musicTime > window)
					afterCheck = true;
				else
					afterCheck = false;
			}

			if (musicTime >= qFirst.EventTime)
			{
				if (musicTime - qFirst.EventTime > window)
					beforeCheck = false;
				else
					beforeCheck = true;
			}
			else
			{
				if (qFirst.EventTime - musicTime > window)
					beforeCheck = true;
				else
					beforeCheck = false;
			}

			if (beforeCheck && !afterCheck)
			{
				if (trigger == false)
					trigger = true;

				result = 0;     // result == 0 == in window
			}
			else if (!beforeCheck)
			{
				result = -1;    // result == -1 == before window
				trigger = false;
			}
			else if (afterCheck)
			{
				result = 1;     // result == 1 = after window
				trigger = false;
			}

			return result;
		}

		/// <summary>
		/// Takes the first integer as the octave and the upper-cased rest as a sharp or flat name:
		/// (octave + 2) * 12 plus the semitone, e.g. "C#3" gives 61 and "Bb-1" gives 22. Unknown
		/// names return -1; a name with no digits makes Convert.ToInt32 throw.
		/// </summary>
		public static int MidiNoteNameToNoteNumber(string name)
		{
			string numberpart = System.Text.RegularExpressions.Regex.Match(name, @"-?\d+").Value;
			string notepart = name.Remove(name.IndexOf(numberpart), numberpart.Length);
			notepart = notepart.ToUpper();
			int midiNumber = System.Convert.ToInt32(numberpart);
			midiNumber += 2;
			midiNumber *= 12;

			switch (notepart)
			{
				case "C": return midiNumber;
				case "C#": return midiNumber + 1;
				case "DB": return midiNumber + 1;
				case "D": return midiNumber + 2;
				case "D#": return midiNumber + 3;
				case "EB": return midiNumber + 3;
				case "E": return midiNumber + 4;
				case "F": return midiNumber + 5;
				case "F#": return midiNumber + 6;
				case "GB": return midiNumber + 6;
				case "G": return midiNumber + 7;
				case "G#": return midiNumber + 8;
				case "AB": return midiNumber + 8;
				case "A": return midiNumber + 9;
				case "A#": return midiNumber + 10;
				case "BB": return midiNumber + 10;
				case "B": return midiNumber + 11;
			}

			return -1;
		}

		/// <summary>
		/// Gives sharps only; 61 gives key 1, "C#", and octave 61 / 12 - 2 = 3, so "C#3".
		/// </summary>
		public static string MidiNoteNumberToKeyName(int midiNumber)
		{
			int key = midiNumber % 12;
			int octave = (midiNumber / 12) - 2;   // hackulated to make - 2 correct; percieved octaves are wrong for default midiest. fine; we know where we're going!

			string result = string.Empty;

			switch (key)
			{
				case 0: result += "C"; break;
				case 1: result += "C#"; break;
				case 2: result += "D"; break;
				case 3: result += "D#"; break;
				case 4: result += "E"; break;
				case 5: result += "F"; break;
				case 6: result += "F#"; break;
				case 7: result += "G"; break;
				case 8: result += "G#"; break;
				case 9: result += "A"; break;
				case 10: result += "A#"; break;
				case 11: result += "B"; break;
			}

			result += octave;

			return result;
		}

	}

	/// <summary>
	/// Bar, beat and a possibly fractional measure, kept with an EventTime. The comparison
	/// operators read only the grid fields, while StateCheck's window test reads EventTime.
	/// </summary>
	public struct PulseQuantiseTiming
	{
		public PulseQuantiseTiming(MidiNoteData note)
		{
			_bar = -1;
			_beat = -1;
			_measure = -1.0f;

			_eventTime = note.m_start;
			EventToQuantiseTime(_eventTime);
		}

		public PulseQuantiseTiming(int bar, int beat, int measure)
		{
			_bar = bar;
			_beat = beat;
			_measure = measure;

			_eventTime = DeriveEventTime(_bar, _beat, _measure);
		}

		public PulseQuantiseTiming(PulseQuantiseTiming other)
		{
			_bar = other._bar;
			_beat = other._beat;
			_measure = other._measure;
			_eventTime = other._eventTime;
		}

		public void Set(int bar, int beat, int measure)
		{
			_bar = bar;
			_beat = beat;
			_measure = measure;
			_eventTime = DeriveEventTime(_bar, _beat, _measure);
		}

		public static float DeriveEventTime(PulseQuantiseTiming q)
		{
			return DeriveEventTime(q._bar, q._beat, q._measure);
		}

		public static float DeriveEventTime(float bar, float beat, float measure)
		{
			return (bar * 1.6f) + (beat * 0.4f) + (measure * 0.1f);
		}

		private void EventToQuantiseTime(float start)
		{
			// Example: 2.25 gives bar 1, remainder 0.65, beat 1, remainder 0.25, measure 2.5; each
			// remainder is rounded to four decimals before the next division.
			_bar = (int)(start / 1.6f);
			float rem_bar = (float)System.Math.Round((start % 1.6f), 4);

			_beat = (int)(rem_bar / 0.4f);
			float rem_beat = (float)System.Math.Round((rem_bar % 0.4f), 4);

			_measure = (float)System.Math.Round((rem_beat / 0.1f), 4);
		}

		public void QuantiseToHalfMeasure(int numBars)
		{
			// Math.Round sends halves to even, so measure 2.25 becomes 2.0 and 2.75 becomes 3.0;
			// reaching 4 carries into the beat, then the bar, and a bar reaching numBars wraps to
			// 0. EventTime is not updated.
			_measure = (float)System.Math.Round((_measure * 2.0f)) / 2.0f;

			if (_measure == 4.0f)
			{
				_measure = 0.0f;
				_beat++;

				if (_beat == 4)
				{
					_beat = 0;
					_bar++;

					if (_bar >= numBars)
					{
						_bar = 0;
					}
				}
			}
		}

		public float Measure { get { return _measure; } }

		/// <summary>
		/// Rebuilds the grid from o's EventTime, then borrows once per level: a negative measure
		/// adds 4 and takes a beat, a negative beat adds 4 and takes a bar, a negative bar adds
		/// numOfBars. E.g. bar 0, beat 0, measure 1 less 2 with 4 bars gives bar 3, beat 3, measure
		/// 3, time 6.3.
		/// </summary>
		public static PulseQuantiseTiming Subtract(PulseQuantiseTiming o, float measure, int numOfBars)
		{
			PulseQuantiseTiming result = new PulseQuantiseTiming();
			result._eventTime = o._eventTime;
			result.EventToQuantiseTime(result._eventTime);

			result._measure -= measure;
			if (result._measure < 0.0f)
			{
				result._measure += 4.0f;

				result._beat--;
			}

			if (result._beat < 0)
			{
				result._beat += 4;

				result._bar--;
			}

			if (result._bar < 0)
			{
				result._bar += numOfBars;
			}

			result.EventTime = DeriveEventTime(result);

			return result;
		}

		/// <summary>
		/// With wrap, a time past barLength * 1.6 is folded back once, e.g. 6.35 + 0.1 with 4 bars
		/// gives 0.05, measure 0.5; a time exactly at the loop length is kept. The grid is rebuilt
		/// in every case.
		/// </summary>
		public void AddEventTime(float eventTime, int _barLength, bool wrap = true)
		{
			_eventTime += eventTime;
			if (wrap && (_eventTime > (_barLength * 1.6f)))
			{
				_eventTime -= (_barLength * 1.6f);
			}
			EventToQuantiseTime(_eventTime);
		}

		public static bool operator ==(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) == QuantiseToEventTime(s);
		}

		public static bool operator !=(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) != QuantiseToEventTime(s);
		}

		public override bool Equals(object o)
		{
			// Unboxing null or another type throws, which is caught and reported as unequal.
			try { return (this == (PulseQuantiseTiming)o); }
			catch { return false; }
		}

		public override int GetHashCode()
		{
			// Throws on every call, so these values cannot be keys in hashed collections.
			throw new System.Exception("PulseQuantiseTiming GetHashCode()");
		}

		public static bool operator >=(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) >= QuantiseToEventTime(s);
		}

		public static bool operator <=(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) <= QuantiseToEventTime(s);
		}

		public static bool operator >(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) > QuantiseToEventTime(s);
		}

		public static bool operator <(PulseQuantiseTiming f, PulseQuantiseTiming s)
		{
			return QuantiseToEventTime(f) < QuantiseToEventTime(s);
		}

		public static float QuantiseToEventTime(PulseQuantiseTiming o)
		{
			return (o._bar * 1.6f) + (o._beat * 0.4f) + (o._measure * 0.1f);
		}

		public float EventTime { get { return _eventTime; } set { _eventTime = value; } }

		private int _bar;
		private int _beat;
		private float _measure;

		private float _eventTime;
	}

	public class MidiInfo
	{
		public MidiSequenceData m_Data;

		public string Name
		{
			get { return m_Data != null ? m_Data.m_name : string.Empty; }
		}

		/// <summary>
		/// Bit i of tracks selects track i, e.g. 5 selects tracks 0 and 2; with no selected notes
		/// the -1 start is clamped to 0.
		/// </summary>
		public int GetMinNote(uint tracks = 0xffffffff)
		{
			int result = -1;
			if (m_Data != null)
			{
				for (int i = 0; i < m_Data.m_tracks.Count; i++)
				{
					if ((tracks & (1 << i)) != 0)
					{
						foreach (MidiNoteData n in m_Data.m_tracks[i].m_notes)
						{
							if (result == -1 || result > n.m_note)
							{
								result = n.m_note;
							}
						}
					}
				}
			}
			return Mathf.Max(0, result);
		}

		public int GetMaxNote(uint tracks = 0xffffffff)
		{
			int result = -1;
			if (m_Data != null)
			{
				for (int i = 0; i < m_Data.m_tracks.Count; i++)
				{
					if ((tracks & (1 << i)) != 0)
					{
						foreach (MidiNoteData n in m_Data.m_tracks[i].m_notes)
						{
							if (result == -1 || result < n.m_note)
							{
								result = n.m_note;
							}
						}
					}
				}
			}
			return Mathf.Max(0, result);
		}

		public float Duration
		{
			get { return m_Data != null ? m_Data.m_length : 0.0f; }
		}

		/// <summary>
		/// Clears the list, then takes notes whose start lies in (t0, t1], so back-to-back calls
		/// sharing an end point never return a note twice; t0 1.0 and t1 1.5 take a note at 1.5 but
		/// not one at 1.0.
		/// </summary>
		public void GetNotes(ref List<MidiNoteData> result, float t0, float t1, uint tracks = 0xffffffff)
		{
			result.Clear();
			if (m_Data != null)
			{
				for (int i = 0; i < m_Data.m_tracks.Count; i++)
				{
					if ((tracks & (1 << i)) != 0)
					{
						var track = m_Data.m_tracks[i];

						int noteCount = track.m_notes.Count;
						int searchPos = track.m_searchPos;
						// Every note is checked; m_searchPos only sets where the scan starts and
						// so the order notes are added.
						for (int j = 0; j < noteCount; j++)
						{
							int noteIndex = (j + track.m_searchPos) % noteCount;
							MidiNoteData n = track.m_notes[noteIndex];
							float start = n.m_start;
							if (start <= t1 && start > t0)
							{
								searchPos = Mathf.Min(noteIndex, searchPos);
								result.Add(n);
							}
						}
						track.m_searchPos = searchPos;
					}
				}
			}
		}

		/// <summary>
		/// Replaces any earlier data, fills it from the JSON fields of the same names and builds
		/// the trigger info; an empty notes or pitch array leaves the track's initial empty list.
		/// </summary>
		public void ParseFromJson(string jsonText)
		{
			m_Data = new MidiSequenceData();

			SimpleJSON.JSONNode root = SimpleJSON.JSONNode.Parse(jsonText);

			m_Data.m_format = root["m_format"].AsInt;
			m_Data.m_length = root["m_length"].AsFloat;
			m_Data.m_name = root["m_name"].Value;
			m_Data.m_ticksPerBeat = root["m_ticksPerBeat"].AsInt;
			SimpleJSON.JSONArray tempos = root["m_tempos"].AsArray;
			m_Data.m_tempos = new List<MidiTempoData>();
			for (int i = 0; i < tempos.Count; i++)
			{
				SimpleJSON.JSONNode t = tempos[i];
				MidiTempoData td = new MidiTempoData();
				td.m_tempo = t["m_tempo"].AsFloat;
				td.m_start = t["m_start"].AsFloat;
				td.m_duration = t["m_duration"].AsFloat;
				m_Data.m_tempos.Add(td);
			}
			SimpleJSON.JSONArray tracks = root["m_tracks"].AsArray;
			m_Data.m_tracks = new List<MidiTrackData>();
			for (int i = 0; i < tracks.Count; i++)
			{
				SimpleJSON.JSONNode t = tracks[i];
				MidiTrackData track = new MidiTrackData();
				track.m_name = t["m_name"].Value;
				track.m_length = t["m_length"].AsFloat;
				m_Data.m_tracks.Add(track);

				SimpleJSON.JSONArray notes = t["m_notes"].AsArray;
				if (notes.Count > 0)
				{
					track.m_notes = new List<MidiNoteData>();
					foreach (SimpleJSON.JSONNode n in notes)
					{
						MidiNoteData md = new MidiNoteData();
						md.m_note = n["m_note"].AsInt;
						md.m_velocity = n["m_velocity"].AsInt;
						md.m_channel = n["m_channel"].AsInt;
						md.m_start = n["m_start"].AsFloat;
						md.m_duration = n["m_duration"].AsFloat;
						track.m_notes.Add(md);
					}
				}

				SimpleJSON.JSONArray pitchValues = t["m_pitchValues"].AsArray;
				if (pitchValues.Count > 0)
				{
					track.m_pitchValues = new List<PitchEventData>();
					foreach (SimpleJSON.JSONNode p in pitchValues)
					{
						PitchEventData pd = new PitchEventData();
						pd.m_position = p["m_position"].AsFloat;
						pd.m_value = p["m_value"].AsFloat;
						track.m_pitchValues.Add(pd);
					}
				}

			}

			DeriveTriggerInfo();
		}

		/// <summary>
		/// Appends to each track's _triggers, which ParseFromJson has just created empty.
		/// </summary>
		void DeriveTriggerInfo()
		{
			foreach (MidiTrackData track in m_Data.m_tracks)
			{
				foreach (MidiNoteData note in track.m_notes)
				{
					track._triggers.Add(new StingerPulseInfo(note));
				}
			}
		}

	}

}
