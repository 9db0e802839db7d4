/*
 * Checks MusicSync, pulse responders and pooled sound handles through AkSoundEngine. The tests
 * read its PostedEvents, States and RTPC tables and raise callbacks by playing id. MakeSync builds
 * a sync with a main track bar length of 4 and one MIDI pattern per instrument from the Midi
 * string, then activates it. StartMusic starts the game music and returns the playing id that the
 * raised callbacks must carry. Recorder logs what a MusicPulseResponse receives, and Clean
 * destroys whatever survived and steps a frame before the next test.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class MusicTests
{
	// Records what a responder's pulses and MIDI notes give it.
	class Recorder : MusicPulseResponse
	{
		/// <summary>
		/// Pre gets each pre-trigger note; Hits and Notes get each trigger's source and note, in
		/// order.
		/// </summary>
		public List<int> Pre = new List<int>();
		public List<MusicPulseSource> Hits = new List<MusicPulseSource>();
		public List<int> Notes = new List<int>();
		public override void OnPreTrigger(MusicPulseSource source, int note) { Pre.Add(note); }
		public override void OnTrigger(MusicPulseSource source, int note) { Hits.Add(source); Notes.Add(note); }
	}

	// One track, one note (72 = "C4") at 0.8: bar 0, beat 2.
	const string Midi = "{\"m_name\":\"Bells\",\"m_length\":6.4,\"m_tracks\":[{\"m_name\":\"t\",\"m_notes\":[{\"m_note\":72,\"m_velocity\":90,\"m_start\":0.8,\"m_duration\":0.1}]}]}";

	static MusicSync MakeSync(params string[] instruments)
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Music");
		// Inactive until the patterns are added, so they are present when the sync wakes.
		go.SetActive(false);
		MusicSync sync = go.AddComponent<MusicSync>();
		sync.m_MainTrackBarLength = 4;
		foreach (string instrument in instruments)
			sync.m_MidiPatterns.Add(new MidiPattern { m_instrument = instrument, m_Quantise = false, m_Asset = new TextAsset(Midi) });
		go.SetActive(true);
		return sync;
	}

	static uint StartMusic(MusicSync sync)
	{
		sync.StartGame();
		// FindLast picks the newest Play_Music, since earlier tests' events may still be in the
		// list.
		AkPostedEvent music = AkSoundEngine.PostedEvents.FindLast(e => e.Name == "Play_Music");
		Assert.Same(sync.gameObject, music.GameObject);
		return music.PlayingId;
	}

	/// <summary>
	/// A beat callback with 0.4 per beat and 1.6 per bar, which is four beats of 0.4.
	/// </summary>
	static void Beat(uint id) { AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBeat, 0.4f, 1.6f); }

	static Recorder Responder(string type, Vector3 position)
	{
		GameObject go = new GameObject(type);
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<MusicPulseResponder>().m_ObjectType = type;
		Recorder recorder = go.AddComponent<Recorder>();
		go.SetActive(true);
		return recorder;
	}

	static void Clean(params Component[] parts)
	{
		foreach (Component part in parts)
			if (part)
				Object.DestroyImmediate(part.gameObject);
		GameFixture.Frames(1);
	}

	[Fact]
	public void WwiseMusicCallbacksDriveTheClockAndTheJobs()
	{
		MusicSync sync = MakeSync();
		MusicSyncMonoBehaviour owner = new GameObject("Owner").AddComponent<MusicSyncMonoBehaviour>();
		try
		{
			uint id = StartMusic(sync);
			int beats = 0, bars = 0, cues = 0;
			// The beat job is registered with 0 and 2; three beats are raised below, and it counts
			// two.
			owner.CallOnMusicBeat(() => beats++, 0, 2);
			owner.CallOnMusicBar(() => bars++);
			owner.CallOnMusicUserCue(() => cues++, "Drop");
			Beat(id);
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBeat, 0.5f, 2.0f);
			Beat(id);
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBar, 0.4f, 2.0f);
			// The cue is registered as Drop and raised as drop, and it still counts; other matches
			// nothing.
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncUserCue, 0.4f, 1.6f, "drop");
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncUserCue, 0.4f, 1.6f, "other");
			Assert.Equal((2, 1, 1), (beats, bars, cues));
			// Three beat callbacks and one bar callback give beat 3 and bar 1.
			Assert.Equal((3, 1), (sync.CurrentBeat, sync.CurrentBar));
			Assert.Equal(2.0f, sync.BarTimeLength);
			// The last callback gave 0.4 per beat and 2.0 per bar: 60 / 0.4 = 150 beats per
			// minute.
			Assert.Equal(150f, sync.m_BeatsPerMinute, 3);

			// Owner gone: its jobs end with it.
			Object.DestroyImmediate(owner.gameObject);
			Beat(id);
			Assert.Equal(2, beats);
		}
		finally { Clean(owner, sync); }
	}

	[Fact]
	public void StatesRtpcsAndPulseLocksReachWwise()
	{
		MusicSync sync = MakeSync("Light");
		MidiPatternTrigger light = null;
		try
		{
			sync.SetState("Chordchanges", "Dm_7");
			// With the chord state at Dm_7, the trigger Hit resolves to HitDm.
			Assert.Equal("HitDm", sync.ResolveTriggerToChord("Hit"));

			AkSoundEngine.SetRTPCValue("MusicLevel", -6f);
			// The sync's RTPC value lags a frame: it reads 0 until the frame has run, then -6.
			Assert.Equal(0f, sync.GetRTPCValue("MusicLevel"));
			GameFixture.Frames(1);
			Assert.Equal(-6f, sync.GetRTPCValue("MusicLevel"));

			// A "Light" stinger with no MidiPatternTrigger yet must not stop the unlock.
			MusicSync.UnlockPulse("Glow");
			Assert.True(sync.IsPulseUnlocked("Glow"));
			Assert.Equal("On", AkSoundEngine.States["Glow"]);
			// Locking reports true and sets the Wwise state back to Off.
			Assert.True(MusicSync.LockPulse("Glow"));
			Assert.Equal("Off", AkSoundEngine.States["Glow"]);
			Assert.False(sync.IsPulseUnlocked("Glow"));

			// A zone's lights (ProximityPulseState) pulse while its state is unlocked, and stop once locked.
			light = new GameObject("LightTrigger").AddComponent<MidiPatternTrigger>();
			light.m_instrument = "Light";
			GameFixture.Frames(1); // the trigger registers at Start
			// Unlocking Zone for Light adds the LightZone responder type to the trigger, and
			// locking it removes that type.
			MusicSync.UnlockPulse("Zone", "Light");
			Assert.True(light.m_ResponderTypes.Contains("LightZone"));
			MusicSync.LockPulse("Zone", "Light");
			Assert.False(light.m_ResponderTypes.Contains("LightZone"));
		}
		finally { Clean(light, sync); }
	}

	[Fact]
	public void MidiStingerPreTriggersPlaysAndSoundsOnTheNearestResponder()
	{
		MusicSync sync = MakeSync("Bell");
		GameObject triggerObject = new GameObject("Trigger");
		MidiPatternTrigger trigger = triggerObject.AddComponent<MidiPatternTrigger>();
		trigger.m_instrument = "Bell";
		// Visibility is ignored here, and positional audio is turned on, so the event is posted on
		// the responding bell's object.
		trigger.m_IgnoreVisibility = true;
		trigger.m_TriggerPositionalAudio = true;
		trigger.m_ResponderTypes.Add("Bell");
		Recorder bell = Responder("Bell", new Vector3(2, 0, 0));
		Recorder off = Child(bell.gameObject, "Off").AddComponent<Recorder>();
		off.gameObject.SetActive(false);
		try
		{
			// One pattern gives exactly one stinger.
			Assert.Single(sync._stingers);
			GameFixture.Frames(1); // the trigger registers at Start
			uint id = StartMusic(sync);
			// An entry, a bar and two beats start the music clock that the stinger plays against.
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncEntry, 0.4f, 1.6f);
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBar, 0.4f, 1.6f);
			Beat(id);
			Beat(id); // music time 0.4, climbing
			GameFixture.Run(() => bell.Notes.Count > 0, 40);
			Assert.Equal(new[] { 72 }, bell.Pre);
			Assert.Equal(new[] { 72 }, bell.Notes);
			Assert.Empty(off.Notes); // a response on an inactive child stays quiet
			Assert.Contains(AkSoundEngine.PostedEvents, e => e.Name == "Bell" && e.GameObject == bell.gameObject);
			// The note number is also sent as the bell's MidiNote RTPC.
			Assert.Equal(72f, AkSoundEngine.ObjectRTPCs[(bell.gameObject, "MidiNote")]);

			// The play window closes 0.1 after the note (bar length 4), not 1.7 after it.
			StingerPulseInfo note = sync._stingers[0]._stingerNotes[0];
			bool played = false;
			Assert.Equal(1, note.ShouldPlayResponse(note.ExpectedResponse.EventTime + 0.5f, ref played, 4));
			// A note at the loop start (0.1): its pre-response window wraps from 6.3, and it plays
			// in every loop.
			StingerPulseInfo first = new StingerPulseInfo(new StingerPulseInfo(new MidiNoteData { m_start = 0.1f }), 4);
			first.SetPreResponseTrigger(2.0f);
			for (int loop = 0; loop < 2; ++loop)
				Assert.Equal((0, 0), (first.ShouldTriggerPreResponse(6.35f, ref played, 4), first.ShouldPlayResponse(0.15f, ref played, 4)));

			// Enabling again keeps one stinger per track and its trigger.
			sync.gameObject.SetActive(false);
			sync.gameObject.SetActive(true);
			Assert.Single(sync._stingers);
			// The stinger keeps the trigger that registered before the toggle.
			Assert.Same(trigger, sync._stingers[0]._trigger);
		}
		finally { Clean(bell, trigger, sync); }
	}

	[Fact]
	public void PulseRingTriggersByDistanceAndTheRepeaterEchoesItOnce()
	{
		// A sync gone in the frame the next one starts its music must not take the new ghost along.
		MusicSync old = MakeSync();
		StartMusic(old);
		Object.DestroyImmediate(old.gameObject);
		MusicSync sync = MakeSync();
		Recorder near = Responder("Stone", new Vector3(1, 0, 0));
		// The repeater on the near stone echoes pulses with a beat length of 2.
		near.gameObject.AddComponent<MusicPulseRepeater>().m_PulseBeatLength = 2;
		Recorder far = Responder("Stone", new Vector3(3, 0, 0));
		try
		{
			uint id = StartMusic(sync);
			Beat(id);
			// A pulse from the origin reaches the stones at distances 1 and 3.
			MusicPulseSource pulse = MusicPulseSource.CreatePulse(Vector3.zero, null, 2);
			pulse.m_TriggerAllTypes = true;
			Assert.True(GameFixture.Run(() => far.Hits.Count >= 2, 200));
			Assert.True(GameFixture.Run(() => MusicPulseSource.ActivePulses.Count == 0, 200));

			// The near stone hears only the first pulse, not the echo it starts.
			Assert.Equal(new MusicPulseSource[] { pulse }, near.Hits);
			MusicPulseSource echo = far.Hits[1];
			Assert.NotSame(pulse, echo);
			// The echo is a new source carrying the first pulse's Id.
			Assert.Equal(pulse.Id, echo.Id);
			Assert.Equal(2, far.Pre.Count);
			// The far stone's first hit is the original pulse, and its pre-trigger gives note -1.
			Assert.True(far.Hits[0] == pulse && far.Pre[0] == -1);
			// The echo's sound is posted on the GhostMusicSync object.
			Assert.Contains(AkSoundEngine.PostedEvents, e => e.Name == "Stone" && e.GameObject.name == "GhostMusicSync");
		}
		finally { Clean(near, far, sync); }
	}

	[Fact]
	public void PulsesPushedOutWhenFourRunAreNoLongerActive()
	{
		MusicSync sync = MakeSync();
		try
		{
			uint id = StartMusic(sync);
			Beat(id);
			for (int i = 0; i < 5; ++i)
				MusicPulseSource.CreatePulse(Vector3.zero, null, 1);
			Assert.True(GameFixture.Run(() => MusicPulseSource.ActivePulses.Count == 4, 60));
			// One destroyed mid-ring (as by a level load) leaves the list.
			MusicPulseSource gone = MusicPulseSource.ActivePulses[0];
			// DestroyImmediate takes it off the list at once, going from 4 to 3.
			Object.DestroyImmediate(gone.gameObject);
			Assert.Equal(3, MusicPulseSource.ActivePulses.Count);
			Assert.True(GameFixture.Run(() => MusicPulseSource.ActivePulses.Count == 0, 200));
		}
		finally { Clean(sync); }
	}

	[Fact]
	public void SoundHandlesReturnTheirSourceToThePoolAtTheEndOfTheEvent()
	{
		GameFixture.Boot();
		SoundHandle first = SoundEngine.PlayEvent2D("Ping");
		// The last posted event is this Ping, and its object is the pooled emitter.
		AkPostedEvent ping = AkSoundEngine.PostedEvents[AkSoundEngine.PostedEvents.Count - 1];
		GameObject emitter = ping.GameObject;
		Assert.Equal("Ping", ping.Name);
		first.PostEvent("Echo");
		AkPostedEvent echo = AkSoundEngine.PostedEvents[AkSoundEngine.PostedEvents.Count - 1];
		// The end of Ping lets the frame below return the handle and its emitter to the pool.
		Assert.True(AkSoundEngine.RaiseCallback(ping.PlayingId, AkCallbackType.AK_EndOfEvent, null));
		GameFixture.Frames(1);

		// The emitter still exists after the frame, kept for reuse.
		Assert.True(emitter);
		SoundHandle second = SoundEngine.PlayEvent2D("Pong");
		Assert.Same(emitter, AkSoundEngine.PostedEvents[AkSoundEngine.PostedEvents.Count - 1].GameObject);
		// The next play reuses both the emitter and the handle.
		Assert.Same(first, second);
		// The echo of the handle's last use ends late: it leaves the new play alone.
		Assert.True(AkSoundEngine.RaiseCallback(echo.PlayingId, AkCallbackType.AK_EndOfEvent, null));
		// The late end of Echo, from the handle's earlier use, leaves the new Pong playing.
		Assert.True(second.Playing);
	}
}
