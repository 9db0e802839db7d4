/*
 * Keeps gameplay in time with music played through the Ak sound engine by turning its music-sync
 * callbacks into counters, countdowns and job signals. StartMusic posts the music event with beat,
 * bar, grid, cue, entry and exit callbacks routed to MusicCallbackHandler, which advances beat and
 * bar counters, refills the countdowns in m_timeBeforeQuant and signals the job lists that
 * behaviours filled through AddJob. LateUpdate runs those countdowns down each frame and derives
 * the half, quarter, eighth and sixteenth positions inside the current beat. OnEnable parses each
 * MIDI pattern into one StingerInfo per track, and RegisterMidiPatternTrigger attaches responders
 * to them. Update then feeds a smoothed playback time to every stinger whose state is on, and
 * UnlockState and LockState switch those states.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class MusicSync : Singleton<MusicSync>
{
    /// <summary>
    /// When set, MusicCallbackHandler posts "OnBeat" on every beat callback and "OnBar" on every
    /// bar callback.
    /// </summary>
    static bool _metronome = false;
    public string m_StartEvent = "Play_Music"; // Normally might be an event that starts the syncing with either data from midi, or manually inputted BPM
    /// <summary>
    /// Posted by StopMusic, which OnDisable and StopAll also go through.
    /// </summary>
    public string m_StopEvent = "Stop_Music";

    /// <summary>
    /// Inspector tempo that Awake uses to seed the beat and bar lengths before any callback
    /// arrives; every callback then overwrites it from the segment's beat duration. Update uses it
    /// to size a tick, so 150 gives a 0.4 s beat, a 1.6 s bar and a 0.1 s tick.
    /// </summary>
    public float m_BeatsPerMinute = 150;
    public int m_BeatsPerBar = 4;

    /// <summary>
    /// Each pattern is parsed once in OnEnable, and every track with triggers becomes one entry in
    /// _stingers. GetMidiPattern finds patterns by their parsed name.
    /// </summary>
    public List<MidiPattern> m_MidiPatterns = new List<MidiPattern>();
    public Material m_LightPulseMaterial; // Can be used for quick mocking of light pulsing effects, to let the WWISE stuff have high polyphony
    /// <summary>
    /// Passed to every StingerPulseInfo timing check; DeriveStingerPulseInfo also drops notes whose
    /// expected response falls at or past this bar.
    /// </summary>
    public int m_MainTrackBarLength; // Set for sync from main Audio.
    
    [UnityEngine.Range(0.0f, 1.0f)]
    public float m_BodgyCameraSyrup = 1.0f;

    /// <summary>
    /// Acquired in OnEnable only after boot. While it is null, StartMusic, PlayMusicEvent and
    /// Update do nothing, and OnDisable skips the teardown.
    /// </summary>
    AKTempSource m_MusicSource;

    /// <summary>
    /// Running totals since play began, never wrapped per bar; eighth and sixteenth are recomputed
    /// every LateUpdate from m_CurrentBeat and the elapsed fraction of the beat.
    /// </summary>
    int m_CurrentSixteenth = 0; // So much of these feel redundant
    int m_CurrentEighth = 0;
    int m_CurrentQuarter = 0;
    int m_CurrentHalf = 0;
    int m_CurrentBeat = 0;
    int m_CurrentBar = 0;
    int m_CurrentGrid = 0;

    /// <summary>
    /// Snapshots taken just before the matching current value moves, so a Previous/Current pair
    /// differs only on the frame or callback that advanced it.
    /// </summary>
    int m_PreviousSixteenth = 0;
    int m_PreviousEighth = 0;
    int m_PreviousQuarter = 0;
    int m_PreviousHalf = 0;
    int m_PreviousBeat = 0;
    int m_PreviousBar = 0;
    int m_PreviousGrid = 0;

    /// <summary>
    /// Zero after each beat callback until LateUpdate sees the beat more than half gone; it then
    /// advances the half counter once and stays set until the next beat.
    /// </summary>
    int m_HalfLoop = 0;

    /// <summary>
    /// Only HandleNewBeat reads it; a value of zero or below makes that method signal a bar and
    /// reset it to four.
    /// </summary>
    int m_BeatsUntilBarEnd;

    /// <summary>
    /// Incremented by each beat callback and zeroed at the end of every LateUpdate.
    /// </summary>
    int m_BeatsPerFrame;

    /// <summary>
    /// Cached result of SetPlaybackPosEventTime, refreshed only when TickQuarter is assigned.
    /// </summary>
    float _playBackPosEventTime = 0.0f;

    /// <summary>
    /// Position inside the playing segment. Entry sets all three to -1, a bar callback increments
    /// the bar and sets the beat back to -1, a beat callback increments the beat and zeroes the
    /// quarter, and LateUpdate sets the quarter to 1, 2 and 3.
    /// </summary>
    int _tickQuarter = 0;
    int _tickBeat = 0;
    int _tickBar = 0;

    /// <summary>
    /// Stamped by every TickBeat assignment; Update measures the time since it for tick smoothing.
    /// </summary>
    float m_timeAtLastBeat = 0.0f;

    public float PlayBackPosEventTime
    {
        get { return _playBackPosEventTime; }
    }

    /// <summary>
    /// Built fresh from the tick fields on each read. It can differ from PlayBackPosEventTime after
    /// bar or entry callbacks, which change those fields without going through TickQuarter.
    /// </summary>
    public float PlayBackPosBeatTime
    {
        get 
        {  
            PulseQuantiseTiming playback = new PulseQuantiseTiming(_tickBar, _tickBeat, _tickQuarter);
            return playback.EventTime;
        }
    }

    public int CurrentSixteenth
    {
        get { return m_CurrentSixteenth; }
    }

    public int CurrentEighth
    {
        get { return m_CurrentEighth; }
    }

    public int CurrentQuarter
    {
        get { return m_CurrentQuarter; }
    }

    public int TickQuarter
    {
        get { return _tickQuarter; }
        // Any assignment also recomputes the cached playback event time.
        set { _tickQuarter = value; SetPlaybackPosEventTime(); }
    }

    public int TickBeat
    {
        get { return _tickBeat; }
        // Both the increment on a beat and the reset to -1 on a bar or entry restamp the time, so
        // the smoothing in Update restarts from each of them.
        set { _tickBeat = value; m_timeAtLastBeat = Time.time; }
    }

    public int CurrentHalf
    {
        get { return m_CurrentHalf; }
    }

    public int CurrentBeat
    {
        get { return m_CurrentBeat; }
    }

    public int CurrentBar
    {
        get { return m_CurrentBar; }
    }

    public int CurrentGrid
    {
        get { return m_CurrentGrid; }
    }

    public int PreviousSixteenth
    {
        get { return m_PreviousSixteenth; }
    }

    public int PreviousEighth
    {
        get { return m_PreviousEighth; }
    }

    public int PreviousQuarter
    {
        get { return m_PreviousQuarter; }
    }

    public int PreviousHalf
    {
        get { return m_PreviousHalf; }
    }

    public int PreviousBeat
    {
        get { return m_PreviousBeat; }
    }

    public int PreviousBar
    {
        get { return m_PreviousBar; }
    }

    public int PreviousGrid
    {
        get { return m_PreviousGrid; }
    }

    /// <summary>
    /// Seconds left until the next bar, reset by each bar callback and counted down in LateUpdate.
    /// </summary>
    public float TimeBeforeBar
    {
        get { return m_timeBeforeQuant[(int)BeatQuantisation.Bar]; }
    }

    /// <summary>
    /// Seconds left until the next beat; LateUpdate holds it at zero instead of wrapping, so it
    /// stays there until the next beat callback.
    /// </summary>
    public float TimeBeforeBeat
    {
        get { return m_timeBeforeQuant[(int)BeatQuantisation.Beat]; }
    }

    public float BarTimeLength
    {
        get { return m_barDuration; }
    }

    public float BeatTimeLength
    {
        get { return m_beatDuration; }
    }

    /// <summary>
    /// Fraction of the beat still to go: 1 just after a beat callback, falling toward 0. For
    /// example, 0.1 s left of a 0.4 s beat gives 0.25.
    /// </summary>
    public float BeatRatio
    {
        get
        {
            return TimeBeforeBeat / BeatTimeLength;
        }
    }

    public string m_PauseEvent = "PauseAll";
    public string m_ResumeEvent = "ResumeAll";

    /// <summary>
    /// StartGame signals the start event and OnDisable signals the end event.
    /// </summary>
    GameEvent m_LevelStart = new GameEvent();
    GameEvent m_LevelEnd = new GameEvent();

    /// <summary>
    /// Local mirror of sound-engine states, written by SetState. Update reads it to decide which
    /// stingers run, and GetState, WwiseStateUnlocked and ResolveTriggerToChord read it too.
    /// </summary>
    Dictionary<string, string> m_States = new Dictionary<string, string>();

    /// <summary>
    /// Starts at -1 so the quarter switch in LateUpdate does nothing until the first beat callback
    /// sets it to 0. The values 0, 1 and 2 wait for the 25%, 50% and 75% marks, and 3 waits for the
    /// next beat.
    /// </summary>
    int m_QuarterLoop = -1;

    /// <summary>
    /// Countdowns in seconds, indexed by casting a BeatQuantisation. Callbacks load them with a
    /// full unit length and LateUpdate subtracts frame time from them.
    /// </summary>
    float[] m_timeBeforeQuant = new float[7];
    /// <summary>
    /// Per-name time, in Time.time seconds, of the next allowed trigger for the arbitrary mode of
    /// GetTimeBeforeQuantisation.
    /// </summary>
    Dictionary<string, float> m_timeBeforeQuantArbitrary = new Dictionary<string, float>();

    /// <summary>
    /// The defaults match 150 BPM; Awake and the callbacks replace them.
    /// </summary>
    float m_beatDuration = 0.4f;
    float m_barDuration = 1.6f;

    /// <summary>
    /// Unlocked pulses, mapping game state name to sound-engine state name; having the key is what
    /// counts as unlocked.
    /// </summary>
    Dictionary<string, string> _activatePulses = new Dictionary<string,string>();
    string _activePulse = string.Empty;

    /// <summary>
    /// When set, LateUpdate stops refreshing the cached RTPC values.
    /// </summary>
    static bool _stopRtpc = false;

    // Can register midi patterns against pre-triggering as well.
    // Handles a single bit pattern for a small cue.
    public class StingerInfo
    {
        /// <summary>
        /// When set, notes whose pre-trigger found responders are also queued for positional audio.
        /// </summary>
        public bool _triggerAudio;
        /// <summary>
        /// Set by RegisterMidiPatternTrigger. If it is non-empty, MusicSync.Update runs this
        /// stinger only while m_States maps it to "On".
        /// </summary>
        public string _stateName;
        public string _instrument;
        /// <summary>
        /// Supplies the responders; MusicSync.Update skips the stinger until one is registered.
        /// </summary>
        public MidiPatternTrigger _trigger;

        /// <summary>
        /// The track's notes in the order they were derived, walked as a ring through _searchPos.
        /// </summary>
        public List<StingerPulseInfo> _stingerNotes;
        /// <summary>
        /// Notes whose responders were pre-triggered and are waiting for their response time.
        /// </summary>
        public List<StingerPulseInfo> _preTriggerNotes = new List<StingerPulseInfo>();
        /// <summary>
        /// Notes waiting for their positional audio time.
        /// </summary>
        public List<StingerPulseInfo> _audioTriggerNotes = new List<StingerPulseInfo>();

        public WwiseRtpc m_pitchRtpc;

        /// <summary>
        /// Index of the next note to examine, kept inside 0.._noteCount-1 by TickInt.
        /// </summary>
        public int _searchPos;
        /// <summary>
        /// Fixed to the size of _stingerNotes when the stinger is built.
        /// </summary>
        public int _noteCount;

        /// <summary>
        /// Steps an index and wraps it, so a value above max goes to 0 and one below 0 goes to max.
        /// With max 4, TickInt(4, 1, 4) is 0 and TickInt(0, -1, 4) is 4. A step bigger than one
        /// also lands exactly on 0 or max.
        /// </summary>
        public int TickInt(int source, int num, int max)
        {
            source += num;
            if (source > max)
            {
                source = 0;
            }
            else if (source < 0)
            {
                source = max;
            }
            return source;
        }

        /// <summary>
        /// Runs three passes per frame. The first scans notes from _searchPos and pre-triggers
        /// those due; the second posts due audio; the third plays due responses. The first pass
        /// visits at most _noteCount notes, and each note's check returns a status whose sign, when
        /// non-zero, gives the direction to resync.
        /// </summary>
        public void Update(float musicTime, MusicSync sync)
        {
            for (int i = 0; i < _noteCount; i++)
            {
                StingerPulseInfo eventInfo = _stingerNotes[_searchPos];

                bool floored = false;
                int status = eventInfo.ShouldTriggerPreResponse(musicTime, ref floored, sync.m_MainTrackBarLength);
                // A non-zero status means the playhead is not at this note. The search steps in
                // that direction while notes keep the same status and have not pre-triggered yet,
                // taking at most _noteCount+1 steps.
                if (status == -1 || status == 1)
                {
                    // Start searching forwards.
                    int jump = _searchPos;
                    int compStatus = status;
                    bool searching = true;
                    for (int n = 0; compStatus == status && searching && n <= _noteCount; n++)
                    {
                        jump = TickInt(jump, status, _noteCount - 1);
                        StingerPulseInfo eventInfo2 = _stingerNotes[jump];
                        bool floor2 = false;
                        compStatus = eventInfo2.ShouldTriggerPreResponse(musicTime, ref floor2, sync.m_MainTrackBarLength);
                        searching = !eventInfo2.TriggeredPreResponse;
                    }

                    // Hmm, probably ok to say a post trigger means at end of phrase
                    if (status == -1)
                    {
                        // A backward search stops on a note that differs or has already fired, so
                        // resume one note after it.
                        _searchPos = TickInt(jump, 1, (_noteCount - 1));
                    }
                    else
                    {
                        // A forward search resumes on the note where it stopped.
                        _searchPos = jump;
                    }

                    // Set all end affected stuff to false so it can trigger again.
                    // This is in case it's set to a big phrase speed.
                    int cancelFrom = _searchPos;
                    StingerPulseInfo eventInfo3 = _stingerNotes[_searchPos];
                    PulseQuantiseTiming trigger = eventInfo3.TriggerPreResponse;
                    PulseQuantiseTiming trigger2 = trigger;
                    // Starting after the new search position, this clears TriggeredPreResponse on
                    // the notes that share its pre-response time, stopping at the first different
                    // time or after _noteCount notes.
                    for (int v = 0; trigger2 == trigger && v < _noteCount; v++)
                    {
                        cancelFrom = TickInt(cancelFrom, 1, (_noteCount - 1));
                        StingerPulseInfo eventInfo4 = _stingerNotes[cancelFrom];
                        eventInfo4.TriggeredPreResponse = false;
                        trigger2 = eventInfo4.TriggerPreResponse;
                    }
                    // After a resync the rest of this frame's scan is skipped; the audio and
                    // response passes below still run.
                    break;
                }
                else if (floored)
                {
                    // Due and floored: the trigger fills the note's responder list, and each
                    // responder gets a pre-trigger with the note number. The note is queued for
                    // later passes only if there was at least one responder.
                    if (status == 0)
                    {
                        _trigger.GetResponders(sync, ref eventInfo.m_Responders);
                        int numTriggers = eventInfo.m_Responders.Count;
                        for (int n = 0; n < numTriggers; n++)
                        {
                            eventInfo.m_Responders[n].PreTrigger(null, eventInfo._iNote, false);
                        }
                        if (_triggerAudio && numTriggers > 0)
                        {
                            _audioTriggerNotes.Add(eventInfo);
                        }
                        if (numTriggers > 0) // Also add to pre-trigger so that it gets removed from the global list (_preTriggerNotes) when the count is 0
                        {
                            _preTriggerNotes.Add(eventInfo);
                        }
                    }
                }

                // Advance one note, so a frame walks consecutive notes until it resyncs or has
                // visited _noteCount of them.
                _searchPos = TickInt(_searchPos, 1, (_noteCount - 1));
            }

            // Fire off audio triggers
            for (int i = _audioTriggerNotes.Count - 1; i >= 0; i--)
            {
                // The list is walked from the end so RemoveAt(i) does not shift entries still to
                // be visited.
                bool triggerAudio = false;
                StingerPulseInfo eventInfo = _audioTriggerNotes[i];

                // A set triggerAudio posts the note to every responder and drops it. A positive
                // check without audio drops it unplayed, and any other result keeps it for the
                // next frame.
                int check = eventInfo.ShouldTriggerAudio(musicTime, ref triggerAudio, sync.m_MainTrackBarLength);

                if (triggerAudio) // Trigger.
                {
                    int numTriggers = eventInfo.m_Responders.Count;
                    for (int n = 0; n < numTriggers; n++)
                    {
                        // Posted per responder game object with the note, velocity and off-measure
                        // value, so the sound comes from each responder's position.
                        Singleton<GhostMusicSync>.Instance.PostEvent(true, _instrument, eventInfo.m_Responders[n].gameObject, eventInfo._iNote, eventInfo._velocity, eventInfo.TriggerOffMeasure);
                    }
                    _audioTriggerNotes.RemoveAt(i);
                }
                else if (check > 0)
                {
                    // It's not gunna play, don't bother tracking it.
                    _audioTriggerNotes.RemoveAt(i);
                }
            }

            // Fire off pre-responses
            for (int i = _preTriggerNotes.Count - 1; i >= 0; i--)
            {
                bool floored = false;
                StingerPulseInfo eventInfo = _preTriggerNotes[i];

                // When floored with check 0, every responder's Trigger plays the note. Both this
                // case and a positive check clear TriggeredPreResponse so the note can fire on a
                // later pass through the pattern, then drop it.
                int check = eventInfo.ShouldPlayResponse(musicTime, ref floored, sync.m_MainTrackBarLength);

                if (floored && check == 0)
                {
                    int numResponders = eventInfo.m_Responders.Count;
                    for (int n = 0; n < numResponders; n++)
                    {
                        eventInfo.m_Responders[n].Trigger(null, eventInfo._iNote, false); // Actually play
                    }
                    eventInfo.TriggeredPreResponse = false;
                    _preTriggerNotes.RemoveAt(i);
                }
                else if (check > 0)
                {
                    eventInfo.TriggeredPreResponse = false;
                    _preTriggerNotes.RemoveAt(i);
                }
            }

        }
    }

    /// <summary>
    /// One entry per MIDI track with notes, built in OnEnable and updated in list order by Update.
    /// </summary>
    public List<StingerInfo> _stingers = new List<StingerInfo>();

    static bool m_printchordChange = false;

    /// <summary>
    /// Recycles job objects: AddJob pops one and EndJob pushes it back.
    /// </summary>
    private DPool<MusicSyncJob> m_JobPool = new DPool<MusicSyncJob>();
    /// <summary>
    /// One list per JobType, sized by the enum's name count. OnEnable creates the lists only after
    /// boot.
    /// </summary>
    private DList<MusicSyncJob>[] m_Jobs = new DList<MusicSyncJob>[System.Enum.GetNames(typeof(MusicSyncJob.JobType)).Length];

    /// <summary>
    /// Names registered by the first GetRTPCValue for them; LateUpdate refreshes their values in
    /// m_CachedRTPCResults.
    /// </summary>
    List<string> m_CachedRTPCNames = new List<string>();
    Dictionary<string, float> m_CachedRTPCResults = new Dictionary<string, float>();

    public void Start()
    {
    }

    /// <summary>
    /// Fraction of the unit still to go. With a 1.6 s bar and 0.4 s left, the bar ratio is 0.25.
    /// </summary>
    public float GetQuantisationRatio(BeatQuantisation quant)
    {
        return GetTimeBeforeQuantisation(quant) / GetQuantisationLength(quant);
    }

    public float GetTimeBeforeQuantisation(BeatQuantisation quant)
    {
        return m_timeBeforeQuant[(int)quant];
    }

    /// <summary>
    /// In arbitrary mode it spaces named triggers by one unit length using Time.time instead of the
    /// music clock. The first call for a name stores now and returns 0 with newTrigger true. With a
    /// 0.4 s beat, last trigger at 10.0 and a call at 10.1, it returns 0.3, stores 10.4 and sets
    /// newTrigger; a call at 10.2 then returns 0.2 with newTrigger false. Outside arbitrary mode it
    /// returns the shared countdown and always sets newTrigger.
    /// </summary>
    public float GetTimeBeforeQuantisation(BeatQuantisation quant, bool arbitrary, string name, ref bool newTrigger)
    {
        if (arbitrary)
        {
            float timeNow = Time.time;
            if (m_timeBeforeQuantArbitrary.ContainsKey(name))
            {
                float quantLength = GetQuantisationLength(quant);
                float timeThen = m_timeBeforeQuantArbitrary[name];
                float diff = timeNow - timeThen;
                if (diff > 0)
                {
                    if (diff < quantLength)
                    {
                        float result = quantLength - (timeNow - timeThen);
                        float next = timeNow + result;
                        m_timeBeforeQuantArbitrary[name] = next;
                        newTrigger = true;
                        return result;
                    }
                    m_timeBeforeQuantArbitrary[name] = timeNow;
                    newTrigger = true;
                    return 0.0f;
                }
                newTrigger = false;
                return (timeThen - timeNow);
            }
            
            newTrigger = true;
            m_timeBeforeQuantArbitrary[name] = timeNow;
            return 0.0f;
        }
        newTrigger = true;
        return m_timeBeforeQuant[(int)quant];
    }

    /// <summary>
    /// Grid counts as five bars, and Half through Sixteenth divide the beat, so Quarter here is a
    /// quarter of a beat (0.1 s at 150 BPM). Unknown values and None give 0.
    /// </summary>
    public float GetQuantisationLength(BeatQuantisation quant)
    {
        switch (quant)
        {
            case BeatQuantisation.Grid: return BarTimeLength * 5;
            case BeatQuantisation.Bar: return BarTimeLength;
            case BeatQuantisation.Beat: return m_beatDuration;
            case BeatQuantisation.Half: return BeatTimeLength / 2;
            case BeatQuantisation.Quarter: return BeatTimeLength / 4;
            case BeatQuantisation.Eighth: return BeatTimeLength / 8;
            case BeatQuantisation.Sixteenth: return BeatTimeLength / 16;
            case BeatQuantisation.None: return 0.0f;
        }
        return 0;
    }

    public int GetCurrentQuantisation(BeatQuantisation quant)
    {
        switch (quant)
        {
            case BeatQuantisation.Grid: return m_CurrentGrid;
            case BeatQuantisation.Bar: return m_CurrentBar;
            case BeatQuantisation.Beat: return m_CurrentBeat;
            case BeatQuantisation.Half: return m_CurrentHalf;
            case BeatQuantisation.Quarter: return m_CurrentQuarter;
            case BeatQuantisation.Eighth: return m_CurrentEighth;
            case BeatQuantisation.Sixteenth: return m_CurrentSixteenth;
            case BeatQuantisation.None: return 0;
        }
        return 0;
    }

    /// <summary>
    /// Rounds to the nearest whole unit. With a 0.4 s beat, 0.5 s gives 0.4 and 0.65 s gives 0.8.
    /// Times at or below 0.0001 return 0 before any division.
    /// </summary>
    public float Quantise(BeatQuantisation quant, float time)
    {
        if (time <= 0.0001f)
        {
            return 0;
        }
        float quantLength = GetQuantisationLength(quant);
        return (Mathf.RoundToInt(time / quantLength)) * quantLength;
    }

    /// <summary>
    /// Returns the first parsed pattern whose name matches exactly, case included. Patterns not
    /// parsed yet are skipped, and null means no match.
    /// </summary>
    public MidiPattern GetMidiPattern(string name)
    {
        int numPatterns = m_MidiPatterns.Count;
        for (int i = 0; i < numPatterns; i++)
        {
            if (m_MidiPatterns[i].m_Info != null && m_MidiPatterns[i].m_Info.Name.Equals(name))
            {
                return m_MidiPatterns[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Without a live instance it returns 0 and leaves newTrigger untouched.
    /// </summary>
    public static float GetWaitForIfNeededFloat(BeatQuantisation quant, bool arbitrary, string name, ref bool newTrigger)
    {
        if (Singleton<MusicSync>.Exists)
        {
            return Singleton<MusicSync>.Instance.GetTimeBeforeQuantisation(quant, arbitrary, name, ref newTrigger);
        }
        return 0.0f;
    }

    /// <summary>
    /// Returns a wait object only when the next boundary is more than a frame away and the last one
    /// was more than a frame ago; otherwise it returns null so the caller acts at once. With a 0.4
    /// s beat and 0.016 s frames, 0.3 s left waits, while 0.01 s left or 0.39 s left returns null.
    /// </summary>
    public static WaitForBeatQuantisation GetWaitForIfNeeded(BeatQuantisation quant, bool arbitrary, string name, ref bool newTrigger)
    {
        if (Singleton<MusicSync>.Exists)
        {
            float deltaTime = Time.deltaTime;
            float timeBefore = Singleton<MusicSync>.Instance.GetTimeBeforeQuantisation(quant, arbitrary, name, ref newTrigger);
            if (timeBefore > deltaTime)
            {
                float quantLength = Singleton<MusicSync>.Instance.GetQuantisationLength(quant);
                if (quantLength - timeBefore > deltaTime)
                {
                    return new WaitForBeatQuantisation(quant);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same frame-margin test using the shared countdown only.
    /// </summary>
    public static WaitForBeatQuantisation GetWaitForIfNeeded(BeatQuantisation quant)
    {
        if (Singleton<MusicSync>.Exists)
        {
            float deltaTime = Time.deltaTime;
            float timeBefore = Singleton<MusicSync>.Instance.GetTimeBeforeQuantisation(quant);
            if (timeBefore > deltaTime)
            {
                float quantLength = Singleton<MusicSync>.Instance.GetQuantisationLength(quant);
                if (quantLength - timeBefore > deltaTime)
                {
                    return new WaitForBeatQuantisation(quant);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Turns one MIDI track into a StingerInfo of StingerPulseInfo notes and appends it to
    /// _stingers. Tracks without triggers add nothing.
    /// </summary>
    void DeriveStingerPulseInfo(MidiTrackData track, MidiPattern pattern) // Track is dependent on the side of the midi struct.
   {

        string instrument = pattern.m_instrument;
        bool quantise = pattern.m_Quantise;

        StingerInfo stinger = new StingerInfo();
        List<StingerPulseInfo> stingers = new List<StingerPulseInfo>();

        if (track._triggers.Count > 0)
        {
            stinger._instrument = instrument;

            if (stinger._instrument == string.Empty || stinger._stateName == string.Empty)
            {
                // At present no wwise state can trigger this stinger, so called for.
                return;
            }

            int numRealNotes = track._triggers.Count;

            float startDiff = 0;

            for (int i = 0; i < numRealNotes; i++)
            {
                StingerPulseInfo stingerInfo1;
				stingerInfo1 = track._triggers [i];
                StingerPulseInfo newStinger = new StingerPulseInfo(stingerInfo1, m_MainTrackBarLength);
                // Quantised patterns snap each note to the main-track grid and get 2.0 for the
                // pre-response and 0.75 for the audio trigger; unquantised ones keep 2.0 and use
                // 0.0 for audio.
                if (quantise)
                {
                    newStinger.Quantise(m_MainTrackBarLength);
                    newStinger.SetPreResponseTrigger(2.0f);
                    newStinger.SetAudioTrigger(0.75f);
                }
                else
                {
                    newStinger.SetPreResponseTrigger(2.0f); // Generic pulse stuff doesn't really have a response. The hard numbers work better being pre-triggers
                    newStinger.SetAudioTrigger(0.0f);
                }
                if (startDiff > 0)
                {
                    newStinger.AddEventTime(startDiff);
                }
                // The first note whose expected response reaches bar m_MainTrackBarLength ends the
                // loop, dropping it and every later note of the track.
                if (newStinger.ExpectedResponse>=new PulseQuantiseTiming(m_MainTrackBarLength, 0, 0))
                {
                    break;
                }
                stingers.Add(newStinger);
            }

            stinger._stingerNotes = stingers;
            stinger._searchPos = 0;
            stinger._noteCount = stingers.Count;
            _stingers.Add(stinger);
        }
    }

    /// <summary>
    /// Seeds the durations from the inspector tempo before the base singleton setup runs; here a
    /// bar is always four beats. At 120 BPM this gives a 0.5 s beat and a 2.0 s bar.
    /// </summary>
    protected override void Awake()
    {
        m_beatDuration = 60.0f / m_BeatsPerMinute;
        m_barDuration = 4 * (60.0f / m_BeatsPerMinute);

        base.Awake();
    }

    /// <summary>
    /// Does nothing until BootLoader reports booted. It then creates missing job lists, parses each
    /// unparsed pattern's JSON asset, derives a stinger per track and acquires the music source.
    /// Before boot the lists stay null and AddJob ignores new jobs.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (BootLoader.Booted)
        {
            for (int i = 0; i < System.Enum.GetNames(typeof(MusicSyncJob.JobType)).Length; i++)
            {
                if (m_Jobs[i] == null)
                {
                    m_Jobs[i] = new DList<MusicSyncJob>();
                }
            }

            int numPatterns = m_MidiPatterns.Count;
            for (int i = 0; i < numPatterns; i++)
            {
                MidiPattern pattern = m_MidiPatterns[i];
                if (pattern.m_Info != null)
                {
                    continue; // Parsed at an earlier enable; its stingers are still in _stingers.
                }

                pattern.m_Info = new MidiInfo();
                pattern.m_Info.ParseFromJson(pattern.m_Asset.text);

                foreach (MidiTrackData trackData in pattern.m_Info.m_Data.m_tracks)
                {
                    DeriveStingerPulseInfo(trackData, pattern);
                }

            }

            // Obtaining the source is what lets StartMusic, Update and OnDisable's teardown run.
            m_MusicSource = AKTempSourceManager.GetSource(false, gameObject, "MusicSyncSource");
        }
    }

    /// <summary>
    /// Stops the music, releases the source and destroys the ghost sync only when a source was
    /// acquired. It then stops the stinger triggers' update coroutines and signals level end.
    /// </summary>
    private void OnDisable()
    {
        if (m_MusicSource != null)
        {
            StopMusic();
            AKTempSourceManager.ReleaseSource(m_MusicSource);
            GhostMusicSync.Instance.Destroy(); // it doesn't know when it's not needed anymore so throw it away now.
            m_MusicSource = null;
        }
        foreach (StingerInfo info in _stingers)
        {
            if (info._trigger != null)
            {
                StopCoroutine(info._trigger.MidiPatternTrigger_OccasionalUpdate());
            }
        }

        m_LevelEnd.Signal();
    }

    /// <summary>
    /// Music is started before the level-start event is signalled.
    /// </summary>
    public void StartGame()
    {
        StartMusic();
        m_LevelStart.Signal();
    }

    /// <summary>
    /// The callback flags route beat, bar, grid, sync point, user cue, entry and exit notifications
    /// to MusicCallbackHandler, and the ghost sync starts with it. Without a source nothing is
    /// posted.
    /// </summary>
    public void StartMusic()
    {
        if(m_MusicSource != null)
        {
            AkSoundEngine.PostEvent(m_StartEvent, gameObject, (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry | AkCallbackType.AK_MusicSyncExit | AkCallbackType.AK_MusicSyncPoint | AkCallbackType.AK_MusicSyncGrid | AkCallbackType.AK_MusicSyncUserCue), MusicCallbackHandler, m_MusicSource);
            GhostMusicSync.Instance.PlayMusic();
        }
    }

    /// <summary>
    /// Same callback routing as StartMusic, but the ghost sync is not started.
    /// </summary>
    public void PlayMusicEvent(string musicEvent)
    {
        if(m_MusicSource != null)
        {
            AkSoundEngine.PostEvent(musicEvent, gameObject, (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry | AkCallbackType.AK_MusicSyncExit | AkCallbackType.AK_MusicSyncPoint | AkCallbackType.AK_MusicSyncGrid | AkCallbackType.AK_MusicSyncUserCue), MusicCallbackHandler, m_MusicSource);
        }
    }

    /// <summary>
    /// Posts the stop event with the same callback routing and stops the ghost sync, whether or not
    /// a source is held.
    /// </summary>
    public void StopMusic()
    {
        AkSoundEngine.PostEvent(m_StopEvent, gameObject, (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry | AkCallbackType.AK_MusicSyncExit | AkCallbackType.AK_MusicSyncPoint | AkCallbackType.AK_MusicSyncGrid | AkCallbackType.AK_MusicSyncUserCue), MusicCallbackHandler, m_MusicSource);
        GhostMusicSync.Instance.StopMusic();
    }

    /// <summary>
    /// Stops the music first, then posts "Stop_All".
    /// </summary>
    public void StopAll()
    {
        StopMusic();
        AkSoundEngine.PostEvent("Stop_All", gameObject, (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry | AkCallbackType.AK_MusicSyncExit | AkCallbackType.AK_MusicSyncPoint | AkCallbackType.AK_MusicSyncGrid | AkCallbackType.AK_MusicSyncUserCue), MusicCallbackHandler, m_MusicSource);
    }

    public void PostTrigger(string trigger)
    {
        AkSoundEngine.PostTrigger(trigger,gameObject);        
    }

    /// <summary>
    /// Posts the fixed "OnBeatA" trigger on this object.
    /// </summary>
    public void TestTrigger()
    {
        AkSoundEngine.PostTrigger("OnBeatA", gameObject);
    }

    /// <summary>
    /// Posts the pause or resume event only when the state changes, so repeated calls with the same
    /// flag have no effect.
    /// </summary>
    public void PauseAll(bool pause)
    {
        if (pause && !m_pauseAll)
        {
            SoundEngine.PlayEvent2D(m_PauseEvent);
            m_pauseAll = true;
        }
        else if (!pause && m_pauseAll)
        {
            SoundEngine.PlayEvent2D(m_ResumeEvent);
            m_pauseAll = false;
        }
    }

    bool m_pauseAll = false;

    /// <summary>
    /// Builds the current event time from the bar and beat ticks, counting a negative beat as 0,
    /// plus a smoothing offset. A tick is a quarter of a beat, and each tick since the last beat
    /// adds 0.1, capped at 0.4. At 150 BPM a tick is 0.1 s, so 0.05 s after a beat adds 0.05, and
    /// the cap is reached one full beat later.
    /// </summary>
    void Update()
    {
        if (m_MusicSource != null)
        {
            // Determines the current tick between beats for a "smoothing" effect.
            float timeBetweenLastBeatAndNow = Time.time - m_timeAtLastBeat; 
            float timeBeforeTickDuration = (1.0f / (m_BeatsPerMinute / 60.0f)) / 4.0f; // Length of a tick.
            float _tickOffset = (timeBetweenLastBeatAndNow / timeBeforeTickDuration) * 0.1f;
            _tickOffset = Mathf.Clamp(_tickOffset, 0.0f, 0.4f);

            float curEventTime = PulseQuantiseTiming.DeriveEventTime(_tickBar, _tickBeat > 0 ? _tickBeat : 0, 0) + _tickOffset;

            string state;
            foreach (StingerInfo info in _stingers)
            {
				// Stingers with a state name run only while that state is "On" in m_States; those
				// without a state run whenever they have a trigger.
				if (!string.IsNullOrEmpty(info._stateName)) 
                {
					if (m_States.TryGetValue(info._stateName, out state) && state.Equals("On"))
					{
						if (info._trigger != null)
						{
							info.Update(curEventTime, this);
						}
					}
				} 
                else 
                {
					if (info._trigger != null)
					{
						info.Update(curEventTime, this);
					}
				}
            }
        }
    }

    /// <summary>
    /// Counts every countdown up to Sixteenth down by frame time. Beat is held at zero for the next
    /// callback, while the others wrap by whole units. For example, a 0.01 s quarter countdown
    /// after a 0.016 s frame with a 0.4 s beat becomes 0.094.
    /// </summary>
    void LateUpdate()
    {
        float deltaTime = Time.deltaTime;

        int quantEnd = (int)BeatQuantisation.Sixteenth + 1;
        for (int i = 0; i < quantEnd; i++)
        {
            m_timeBeforeQuant[i] -= deltaTime;
            if (i == (int)BeatQuantisation.Beat)
            {
                if (m_timeBeforeQuant[i] < 0)
                {
                    m_timeBeforeQuant[i] = 0;
                }
            }
            else
            {
                while (m_timeBeforeQuant[i] < 0.0f)
                {
                    m_timeBeforeQuant[i] = GetQuantisationLength((BeatQuantisation)i) + m_timeBeforeQuant[i];
                }
            }
        }

        // Snapshotted every frame, so these Previous values lag Current by exactly one frame.
        m_PreviousEighth = m_CurrentEighth;
        m_PreviousSixteenth = m_CurrentSixteenth;

		float timeBefore = TimeBeforeBeat;
		// Elapsed fraction of the beat: 0 at the beat callback, rising toward 1. With 0.1 s left
		// of 0.4 s it is 0.75.
		float ratio = 1.0f - (timeBefore / BeatTimeLength);

        // Together with the increment made on each beat callback, this makes the half counter rise
        // twice per beat.
        if (m_HalfLoop == 0 && ratio > 0.5f)
        {
            m_PreviousHalf = m_CurrentHalf;
            m_CurrentHalf++;
            m_HalfLoop++;
        }

        // Only one case can fire per frame, so a frame that passes several marks catches up over
        // the following frames. SyncMeasure fires at each mark, and SyncHalfBeat fires at the
        // midpoint as well as on the beat callback.
        switch (m_QuarterLoop)
        {
            case 0:
                if (ratio > 0.25f)
                {
                    m_PreviousQuarter = m_CurrentQuarter;
                    m_CurrentQuarter++;
                    m_QuarterLoop++;
                    TickQuarter = 1;
                    SignalList(MusicSyncJob.JobType.SyncMeasure);
                }
                break;
            case 1:
                if (ratio > 0.5f)
                {
                    m_PreviousQuarter = m_CurrentQuarter;
                    m_CurrentQuarter++;
                    m_QuarterLoop++;
                    TickQuarter = 2;                   
                    SignalList(MusicSyncJob.JobType.SyncHalfBeat);
                    SignalList(MusicSyncJob.JobType.SyncMeasure);
                }
                break;
            case 2:
                if (ratio > 0.75f)
                {
                    m_PreviousQuarter = m_CurrentQuarter;
                    m_CurrentQuarter++;
                    m_QuarterLoop++;
                    TickQuarter = 3;
                    SignalList(MusicSyncJob.JobType.SyncMeasure);
                }
                break;
            default:
                break;
        }

        // With beat 10 and ratio 0.3 the eighth is 80 + 2 = 82. The cap keeps a ratio near 1 from
        // reaching the next beat's first value.
        m_CurrentEighth = (m_CurrentBeat * 8) + Mathf.Min(7, Mathf.FloorToInt(ratio * 8));
        m_CurrentSixteenth = (m_CurrentBeat * 16) + Mathf.Min(15, Mathf.FloorToInt(ratio * 16));

        m_BeatsPerFrame = 0;

        // Refreshes the cached RTPC values only while the application has focus. Only successful
        // reads overwrite the cache, so a failed read keeps the last value.
        if (!_stopRtpc && Application.isFocused)
        {
            float val = 0;

            int valueType = 2;

            int numItems = m_CachedRTPCNames.Count;
            for (int i = 0; i < numItems; i++)
            {
                AKRESULT result = AkSoundEngine.GetRTPCValue(m_CachedRTPCNames[i], gameObject, 0, out val, ref valueType);
                if (result == AKRESULT.AK_Success)
                {
                    m_CachedRTPCResults[m_CachedRTPCNames[i]] = val;
                }
            }
        }
    }

    /// <summary>
    /// Stores the event time of the current bar, beat and quarter ticks for PlayBackPosEventTime.
    /// </summary>
    void SetPlaybackPosEventTime()
    {
        PulseQuantiseTiming playBackPos = new PulseQuantiseTiming(_tickBar, _tickBeat, _tickQuarter);
        _playBackPosEventTime = playBackPos.EventTime;    
    }

    /// <summary>
    /// Every callback resets the tempo from the segment's beat duration, so a 0.5 s beat gives 120
    /// BPM.
    /// </summary>
    void MusicCallbackHandler(System.Object in_cookie, AkCallbackType in_type, System.Object in_info)
    {
        AkCallbackManager.AkMusicSyncCallbackInfo syncInfo = (AkCallbackManager.AkMusicSyncCallbackInfo)in_info;
        m_BeatsPerMinute = 60.0f / syncInfo.segmentInfo.fBeatDuration;
        switch (in_type)
        {
            case AkCallbackType.AK_MusicPlaylistSelect:
                SignalList(MusicSyncJob.JobType.PlaylistSelect);
                break;
            case AkCallbackType.AK_MusicPlayStarted:
                SignalList(MusicSyncJob.JobType.PlayStarted);
                break;
            // SyncBeat and SyncHalfBeat jobs are signalled before the counters move, and
            // SyncMeasure jobs after. The beat, half and sub-beat countdowns are refilled from the
            // new beat duration, and the quarter cycle in LateUpdate restarts.
            case AkCallbackType.AK_MusicSyncBeat:
                SignalList(MusicSyncJob.JobType.SyncBeat);
                SignalList(MusicSyncJob.JobType.SyncHalfBeat);
                {
                    float beatDuration = syncInfo.segmentInfo.fBeatDuration;
                    m_beatDuration = beatDuration;
                    m_BeatsPerMinute = 60.0f / beatDuration;
                    m_timeBeforeQuant[(int)BeatQuantisation.Beat] = beatDuration;
                    m_timeBeforeQuant[(int)BeatQuantisation.Half] = beatDuration / 2.0f;
                    m_timeBeforeQuant[(int)BeatQuantisation.Quarter] = beatDuration / 4.0f;
                    m_timeBeforeQuant[(int)BeatQuantisation.Eighth] = beatDuration / 8.0f;
                    m_timeBeforeQuant[(int)BeatQuantisation.Sixteenth] = beatDuration / 16.0f;
                    m_PreviousBeat = m_CurrentBeat;
                    m_PreviousHalf = m_CurrentHalf;
                    m_PreviousQuarter = m_CurrentQuarter;

                    m_HalfLoop = 0;
                    m_QuarterLoop = 0;

                    m_CurrentQuarter++;
                    m_CurrentHalf++;
                    m_CurrentBeat++;
                    m_BeatsPerFrame++;

                    // The increment restamps m_timeAtLastBeat, and setting TickQuarter to 0
                    // refreshes the cached playback time.
                    TickBeat++;
                    TickQuarter = 0;

                    SignalList(MusicSyncJob.JobType.SyncMeasure);
                    if (_metronome)
                    {
                        PlayEvent("OnBeat");
                    }
                }
                break;
            // SyncBar jobs are signalled before the bar counter moves. Setting the beat tick to -1
            // makes the next beat callback bring it to 0.
            case AkCallbackType.AK_MusicSyncBar:
                SignalList(MusicSyncJob.JobType.SyncBar);
                {
                    m_barDuration = syncInfo.segmentInfo.fBarDuration;
                    m_timeBeforeQuant[(int)BeatQuantisation.Bar] = syncInfo.segmentInfo.fBarDuration;
                    m_CurrentBar++;

                    _tickBar ++;
                    TickBeat = -1;
                    if (_metronome)
                    {
                        PlayEvent("OnBar");
                    }
                }
                break;
            case AkCallbackType.AK_MusicSyncGrid:
                SignalList(MusicSyncJob.JobType.SyncGrid);
                m_CurrentGrid++;
                break;
            case AkCallbackType.AK_MusicSyncPoint:
                SignalList(MusicSyncJob.JobType.SyncPoint);
                break;
            // Only jobs registered with this cue name are signalled, compared without regard to
            // case.
            case AkCallbackType.AK_MusicSyncUserCue:
                SignalListOnCue(MusicSyncJob.JobType.SyncUserCue, syncInfo.pszUserCueName);
                break;
            // Every tick goes back to -1, so the first bar and beat callbacks after entry bring
            // them to 0. The quarter is written directly, so the cached playback time is not
            // refreshed here.
            case AkCallbackType.AK_MusicSyncEntry:
                {
                    _tickQuarter = -1;
                    TickBeat = -1;
                    _tickBar = -1;
                    SignalList(MusicSyncJob.JobType.SyncEntry);
                }

                break;
            case AkCallbackType.AK_MusicSyncExit:
                {
                    SignalList(MusicSyncJob.JobType.SyncExit);
                }
                break;
        }
    }

    void HandleNewBeatSimple()
    {
        SignalList(MusicSyncJob.JobType.SyncBeat);
    }

    /// <summary>
    /// Always signals SyncBeat; when the counter is at or below zero it also resets it to four and
    /// signals SyncBar.
    /// </summary>
    void HandleNewBeat()
    {
        SignalList(MusicSyncJob.JobType.SyncBeat);

        if (m_BeatsUntilBarEnd <= 0)
        {
            m_BeatsUntilBarEnd = 4; //We assume that we are always in 4/4 time signature
            SignalList(MusicSyncJob.JobType.SyncBar);
        }
    }

    /// <summary>
    /// Takes a pooled job, fills it, appends it to the list for its type and registers it with the
    /// owner so both sides hold it. If the list has not been created, no job is taken or
    /// registered.
    /// </summary>
    public void AddJob(MusicSyncMonoBehaviour owner, VoidDelegate call, long waitCount, long callCount, MusicSyncJob.JobType type, string cueName = "")
    {
        DList<MusicSyncJob> list = m_Jobs[(int)type];
        if (list != null)
        {

            MusicSyncJob job = m_JobPool.Pop();
            job.m_Owner = owner;
            job.m_WaitBeforeCall = waitCount;
            job.m_RemainingCalls = callCount;
            job.m_JobType = type;
            job.m_CueName = cueName;
            job.m_Call = call;

            list.InsertAtEnd(job);

            owner.AddJob(job);
        }
    }

    /// <summary>
    /// Detaches the job from its owner, clears its call and owner, then returns it to the pool.
    /// </summary>
    public void EndJob(MusicSyncJob job)
    {
        job.m_Owner.RemoveJob(job);

        job.m_Call = null;
        job.m_Owner = null;
        m_JobPool.Push(job);
    }

    /// <summary>
    /// Does nothing for a game state that is already unlocked. Otherwise it records the mapping and
    /// adds a "Light" plus game state responder type to every Light stinger with a trigger. It then
    /// turns the sound-engine state on in both the mirror and the engine, except when that state is
    /// "Light" or "light".
    /// </summary>
    public void UnlockState(string gameState, string wwiseState)
    {
        if (_activatePulses.ContainsKey(gameState))
        {
            return;
        }

        _activatePulses[gameState] = wwiseState;

        bool notWithStinger = true;

        foreach (StingerInfo stinger in _stingers)
        {
            if (stinger._instrument == "Light" && stinger._trigger != null)
            {
                stinger._trigger.AddResponderType("Light" + gameState);
            }
        }

        if (wwiseState != "Light" && wwiseState != "light")
        {
            SetState(wwiseState, "On", notWithStinger);
        }
    }

    /// <summary>
    /// Does nothing for a game state that is not unlocked. After removing it, the sound-engine
    /// state stays on if another unlocked game state still maps to it.
    /// </summary>
    public void LockState(string gameState, string wwiseState)
    {
        if (!_activatePulses.ContainsKey(gameState))
        {
            return;
        }

        _activatePulses.Remove(gameState);

        bool stillInUse = false;

        foreach (KeyValuePair<string, string> pair in _activatePulses)
        {
            if (pair.Value == wwiseState)
            {
                stillInUse = true;
                break;
            }
        }

        if (!stillInUse && wwiseState != "Light" && wwiseState != "light")
        {
            SetState(wwiseState, "Off", true);
        }
        // Light stingers lose this game state's responder type, and stingers gated by a state no
        // longer in use have their update coroutine stopped.
        foreach (StingerInfo stinger in _stingers)
        {
            if (stinger._instrument == "Light" && stinger._trigger != null)
            {
                stinger._trigger.RemoveResponderType("Light" + gameState);
            }

            if (stinger._stateName == wwiseState && !stillInUse && stinger._trigger != null)
            {
                StopCoroutine(stinger._trigger.MidiPatternTrigger_OccasionalUpdate());
            }
        }
    }

    public void PlayEvent(string name)
    {
        AkSoundEngine.PostEvent(name, gameObject);
    }

    public void SetRTPCValue(string name, float value, float time)
    {
        AkSoundEngine.SetRTPCValue(name, value, gameObject);
    }

    /// <summary>
    /// A null object falls back to this component's game object.
    /// </summary>
    public void SetSwitch(string switchName, string name, GameObject otherObject)
    {
        AkSoundEngine.SetSwitch(switchName, name, (otherObject!= null)? otherObject : gameObject);
    }

    /// <summary>
    /// The mirror is always updated; with sendToWwise false only the mirror changes, and that
    /// mirror is what Update reads.
    /// </summary>
    public void SetState(string name, string value, bool sendToWwise = true)
    {
        m_States[name] = value;
        if (sendToWwise)
        {
            AkSoundEngine.SetState(name, value);
        }
    }

    /// <summary>
    /// Appends the part of the "Chordchanges" state before its first underscore, so trigger "Hit"
    /// with state "Cmaj_2" gives "HitCmaj". The dictionary indexer throws if that state has never
    /// been set.
    /// </summary>
    public string ResolveTriggerToChord(string trigger)
    {
        string chord = m_States["Chordchanges"];

        trigger = trigger + chord.Split('_')[0];

        return trigger;
    }

    /// <summary>
    /// An unknown name gives an empty string.
    /// </summary>
    public string GetState(string name)
    {
        if (m_States.ContainsKey(name))
        {
            return m_States[name];
        }
        return string.Empty;
    }

    /// <summary>
    /// The first request for a name registers it and returns 0; LateUpdate then fills it in, so
    /// later calls return a value up to one frame old. Null or empty names return 0 without being
    /// registered.
    /// </summary>
    public float GetRTPCValue(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return 0.0f;
        }

        float result = 0.0f;
        if (m_CachedRTPCResults.TryGetValue(name, out result))
        {
            return result;
        }

        m_CachedRTPCNames.Add(name);
        m_CachedRTPCResults.Add(name, 0.0f);

        return 0.0f;
    }

    /// <summary>
    /// Next is read before signalling because EndJob may hand the job back to the pool. A job whose
    /// Signal returns false is ended while it still has an owner.
    /// </summary>
    private void SignalListOnCue(MusicSyncJob.JobType type, string cueName)
    {
        MusicSyncJob jobIterator = m_Jobs[(int)type].Root;
        while (jobIterator!=null)
        {
            MusicSyncJob nextJob = jobIterator.Next;
            if (jobIterator.m_CueName.Equals(cueName, System.StringComparison.OrdinalIgnoreCase))
            {
                if (!jobIterator.Signal())
                {
                    if(jobIterator.m_Owner != null)
                    {
                        EndJob(jobIterator);
                    }
                }
            }
            jobIterator = nextJob;
        }
    }

    /// <summary>
    /// Same walk as SignalListOnCue without the cue filter, so every job of the type is signalled.
    /// </summary>
    private void SignalList(MusicSyncJob.JobType type)
    {
        MusicSyncJob jobIterator = m_Jobs[(int)type].Root;
        while (jobIterator!=null)
        {
            MusicSyncJob nextJob = jobIterator.Next;
            if (!jobIterator.Signal())
            {
                if(jobIterator.m_Owner != null)
                {
                    EndJob(jobIterator);
                }
            }
            jobIterator = nextJob;
        }
    }

	/// <summary>
	/// Attaches the trigger to every stinger with the same instrument, copying its state name and
	/// audio flag. A later registration replaces an earlier one, and with no matching stinger
	/// nothing changes.
	/// </summary>
	public void RegisterMidiPatternTrigger(MidiPatternTrigger trigger)
	{
		string instrument = trigger.m_instrument;

		for (int i = 0; i < _stingers.Count; i++) 
		{
			if (_stingers[i]._instrument == instrument)
			{
				StingerInfo old = _stingers[i];
				old._trigger = trigger;
				old._stateName = trigger.m_PulseState;
				old._triggerAudio = trigger.m_TriggerPositionalAudio;
			}
		}
	}

    /// <summary>
    /// Console command that uses one name as both the game and the sound-engine state. It always
    /// returns false.
    /// </summary>
    [CommandLine("UnlockPulse", "Unlock a pulse state")]
    public static bool UnlockPulse(string stateName)
    {
        if (Singleton<MusicSync>.Exists)
        {
            Singleton<MusicSync>.Instance.UnlockState(stateName, stateName);
        }
        return false;
    }

    public static bool UnlockPulse(string gameStateName, string wwiseStateName)
    {
        if (Singleton<MusicSync>.Exists)
        {
            Singleton<MusicSync>.Instance.UnlockState(gameStateName, wwiseStateName);
        }
        return false;
    }

    /// <summary>
    /// Turns the state off in both the mirror and the engine first, except for "Light", even when
    /// the pulse was never unlocked. It returns true only when an unlocked pulse was actually
    /// locked.
    /// </summary>
    [CommandLine("LockPulse", "Lock a pulse state")]
    public static bool LockPulse(string stateName)
    {
        if (Singleton<MusicSync>.Exists)
        {
            if (stateName != "Light") 
            {
                Singleton<MusicSync>.Instance.SetState(stateName, "Off");
            }
            if (Singleton<MusicSync>.Instance.IsPulseUnlocked(stateName))
            {
                Singleton<MusicSync>.Instance.LockState(stateName, stateName);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true whenever the instance exists, including when LockState found nothing to lock.
    /// </summary>
    public static bool LockPulse(string gameStateName, string wwiseStateName)
    {
        if (Singleton<MusicSync>.Exists)
        {
            Singleton<MusicSync>.Instance.LockState(gameStateName, wwiseStateName);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the local mirror, so a state counts as unlocked only while SetState last stored "On"
    /// for it.
    /// </summary>
    public bool WwiseStateUnlocked(string state)
    {
        if (m_States.ContainsKey(state) && m_States[state] == "On")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keyed by game state name, not by sound-engine state.
    /// </summary>
    public bool IsPulseUnlocked(string stateName)
    {
        return _activatePulses.ContainsKey(stateName);
    }

    public string GetActivePulse()
    {
        return _activePulse;
    }
}
