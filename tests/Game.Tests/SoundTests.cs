/*
 * Drives the game's sound components inside a booted GameFixture and checks what reaches
 * AkSoundEngine's records: posted events, triggers, states, switches, and global or per-object
 * RTPCs. Each test builds its objects inactive, configures them, activates them, and then advances
 * frames with GameFixture.Frames or polls with GameFixture.Run. It tears down in a finally block.
 * Sync and Clean work as a pair: Sync reports whether it created the MusicSync, and Clean destroys
 * that instance only in that case. A MusicSync the world already had therefore outlives the test.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class SoundTests
{
	// The MusicSync the sound jobs go through: the world's own if one is up, else one made here.
	static MusicSync Sync(out bool made)
	{
		GameFixture.Boot();
		// made is true only when this call creates the instance. Callers pass it to Clean, so only
		// a MusicSync made here is ever destroyed.
		made = !MusicSync.Exists;
		if (made)
			new GameObject("SoundMusic").AddComponent<MusicSync>();
		// Both branches return MusicSync.Instance, so the caller gets whichever instance is
		// current.
		return MusicSync.Instance;
	}

	/// <summary>
	/// Destroys each given object, or the whole GameObject when given a component. It then removes
	/// the MusicSync only when madeSync is true.
	/// </summary>
	static void Clean(bool madeSync, params Object[] parts)
	{
		foreach (Object part in parts)
			if (part)
				Object.DestroyImmediate(part is Component c ? c.gameObject : part);
		if (madeSync && MusicSync.Exists)
			Object.DestroyImmediate(MusicSync.Instance.gameObject);
		GameFixture.Frames(1);
	}

	static AudioTrigger Trig(AudioMessage type, string name, string enter, string exit)
	{
		// One trigger row: the test expects enter to be used on entering the zone and exit on
		// leaving it.
		return new AudioTrigger { m_MessageType = type, m_Name = name, m_Enter = enter, m_Exit = exit };
	}

	static GameObject Inactive(string name, Vector3 at = default)
	{
		// Components added while the object is inactive get no Awake or OnEnable until
		// SetActive(true), which lets each test finish configuring them first.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = at;
		return go;
	}

	/// <summary>
	/// FindLast gives the most recent posting of that name, or null when none was posted; the
	/// Assert.Null checks rely on the null.
	/// </summary>
	static AkPostedEvent Last(string name) { return AkSoundEngine.PostedEvents.FindLast(e => e.Name == name); }

	/// <summary>
	/// Returns NaN for an RTPC never set, so an equality check fails instead of matching a default
	/// of 0.
	/// </summary>
	static float Rtpc(string name) { return AkSoundEngine.GlobalRTPCs.TryGetValue(name, out float v) ? v : float.NaN; }

	[Fact]
	public void ZoneEnteredThroughAFeederPostsEventsStatesRtpcsAndChordTriggers()
	{
		MusicSync sync = Sync(out bool made);
		GameObject zone = Inactive("Zone");
		AudioOnTrigger audio = zone.AddComponent<AudioOnTrigger>();
		audio.m_Triggers.Add(Trig(AudioMessage.Event, "ZoneEv", "Zone_In", "Zone_Out"));
		audio.m_Triggers.Add(Trig(AudioMessage.Trigger, "ZoneTrig", "", "Leave"));
		audio.m_Triggers[1].m_ResolveExitToChord = true;
		audio.m_Triggers.Add(Trig(AudioMessage.State, "Area", "Inside", "Outside"));
		// The test expects "1" and "0" to be parsed into the RTPC values for entering and leaving.
		audio.m_Triggers.Add(Trig(AudioMessage.RtpcEnterExit, "ZoneMix", "1", "0"));
		// The enter signal reaches a SoundEventGenerator beside a SoundObject: the play row goes
		// on the object, the state row sets the state.
		zone.AddComponent<SoundObject>();
		zone.AddComponent<GameEventMonitor>();
		SoundEventGenerator gen = zone.AddComponent<SoundEventGenerator>();
		gen.SetEventGenFromInfo(new List<SoundEventGenInfo> {
			new SoundEventGenInfo { m_GameEvent = "AudioTriggerEnter", m_SoundEvent = "Zone_Chime", m_Type = SoundEventGen.GenType.PlayAndTrack },
			new SoundEventGenInfo { m_GameEvent = "AudioTriggerEnter", m_Group = "ZoneState", m_SoundEvent = "Entered", m_Type = SoundEventGen.GenType.SetState } });
		// The trigger sphere sits on a child feeder, and the test expects contact there to reach
		// the AudioOnTrigger on the parent zone.
		GameObject feeder = new GameObject("Feeder");
		feeder.transform.SetParent(zone.transform, false);
		SphereCollider area = feeder.AddComponent<SphereCollider>();
		area.isTrigger = true;
		feeder.AddComponent<AudioOnTriggerFeeder>();
		GameObject player = new GameObject("Player") { tag = "Player" };
		SphereCollider body = player.AddComponent<SphereCollider>();
		try
		{
			zone.SetActive(true);
			// A frame passes after activation and before contact, so the components have started.
			GameFixture.Frames(1);
			Physics.Touch(area, body);
			GameFixture.Frames(2);
			Assert.NotNull(Last("Zone_In"));
			Assert.Equal("Inside", AkSoundEngine.States["Area"]);
			Assert.Equal("Entered", AkSoundEngine.States["ZoneState"]);
			// The state row sets ZoneState but posts no event named Entered.
			Assert.Null(Last("Entered"));
			// The play row's event is posted on an object that sits at the zone's position.
			Assert.Equal(zone.transform.position, Last("Zone_Chime").GameObject.transform.position);
			// The RTPC is not set at once, so the check polls with a bound of 30 instead of
			// asserting after the fixed frames.
			Assert.True(GameFixture.Run(() => Rtpc("ZoneMix") == 1f, 30));

			// The chord state is set before leaving because the second row resolves its exit
			// trigger against it: Leave with Dm_7 becomes LeaveDm at the check below.
			sync.SetState("Chordchanges", "Dm_7");
			Physics.Separate(area, body);
			GameFixture.Frames(2);
			Assert.NotNull(Last("Zone_Out"));
			Assert.Equal("Outside", AkSoundEngine.States["Area"]);
			Assert.Equal("LeaveDm", AkSoundEngine.PostedTriggers[AkSoundEngine.PostedTriggers.Count - 1]);
			Assert.True(GameFixture.Run(() => Rtpc("ZoneMix") == 0f, 30));
		}
		finally { Clean(made, zone, player); }
	}

	[Fact]
	public void DistanceToAvatarRtpcFadesToItsExitValueWhenTheZoneFadesOut()
	{
		Sync(out bool made);
		GameObject zone = Inactive("NearZone");
		AudioOnTrigger audio = zone.AddComponent<AudioOnTrigger>();
		// Both values are authored as strings; 10.5 would read differently under a culture that
		// uses a comma as the decimal separator.
		audio.m_Triggers.Add(Trig(AudioMessage.RtpcDistanceToAvatar, "NearZone", "0", "10.5"));
		// Removing any earlier value makes Rtpc return NaN until this zone writes it, so a value
		// left by another test cannot pass the check.
		AkSoundEngine.GlobalRTPCs.Remove("NearZone");
		// The current culture is saved here and restored both right after activation and in
		// finally.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		try
		{
			// The authored numbers read the same on a French machine.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
			zone.SetActive(true);
			GameFixture.Frames(1);
			// Only the activation frame runs under fr-FR, so the authored values are read under it
			// while the rest of the test runs under the saved culture.
			System.Globalization.CultureInfo.CurrentCulture = culture;
			// As a level exit does to its zone's sound.
			audio.DestroyWithFade();
			Assert.True(GameFixture.Run(() => Rtpc("NearZone") == 1f, 30));
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; Clean(made, zone); }
	}

	/// <summary>
	/// Holds the game values the generator reads. The rows below name them Level and Count,
	/// matching m_Level and m_Count.
	/// </summary>
	class Sender : MonoBehaviour
	{
		public GameFloatValue m_Level = new GameFloatValue();
		public GameIntValue m_Count = new GameIntValue();
	}

	[Fact]
	public void ValueGeneratorSendsGameValuesAsLocalAndGlobalRtpcs()
	{
		GameFixture.Boot();
		GameObject go = Inactive("Values");
		// The SoundObject supplies the object the local RTPC lands on, which is the one
		// Values_Loop is posted on.
		go.AddComponent<SoundObject>();
		Sender sender = go.AddComponent<Sender>();
		go.AddComponent<GameEventMonitor>();
		go.AddComponent<SoundValueGenerator>().SetValueGenFromInfo(new List<SoundValueGenInfo> {
			new SoundValueGenInfo { m_GameEvent = "Level", m_Name = "Level_Local", m_Type = SoundValueGen.GenType.LocalRTPC },
			new SoundValueGenInfo { m_GameEvent = "Count", m_Name = "Count_Global", m_Type = SoundValueGen.GenType.GlobalPTPC, m_Time = 0.25f } });
		try
		{
			go.SetActive(true);
			go.GetComponent<SoundObject>().HandleEvent("Values_Loop");
			GameObject source = Last("Values_Loop").GameObject;
			// Values are set after the generator has started and are checked without a frame in
			// between, so each change must reach the engine at once.
			sender.m_Level.Value = 0.75f;
			sender.m_Count.Value = 3;
			Assert.Equal(0.75f, AkSoundEngine.ObjectRTPCs[(source, "Level_Local")]);
			Assert.Equal(3f, Rtpc("Count_Global"));
		}
		finally { Clean(false, go); }
	}

	[Fact]
	public void WindVolumeRaisesItsRtpcsWhileTheAvatarIsInsideAndAgainAfterLeaving()
	{
		MusicSync sync = Sync(out bool made);
		GameObject world = Inactive("WindWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		world.SetActive(true);
		GameObject windObject = Inactive("Wind");
		// A 2×2×2 box centred on the origin: Vector3.zero is inside it, and x = 50 is far outside.
		windObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		WindVolume wind = windObject.AddComponent<WindVolume>();
		wind.m_HasAudio = true;
		wind.m_Wind = new Vector3(0f, 1f, 0f);
		try
		{
			windObject.SetActive(true);
			// Two frames pass so the wind volume is running before StartGame.
			GameFixture.Frames(2);
			// The wind switches on the music's quarter beats; BlownByTheWind asks for the avatar's
			// wind each physics step.
			sync.StartGame();
			// The beat callbacks below are raised against the playing ID of the music that
			// StartGame started.
			uint id = Last("Play_Music").PlayingId;
			int n = 0;
			// Each step advances one frame and asks BubbleManager for the wind at the given
			// position. Because n is shared across calls, a beat callback is raised on steps 0,
			// 20, 40 and so on.
			void Blow(Vector3 at, int frames)
			{
				// The frame advance sits in the loop's increment, so it runs after each step's
				// body.
				for (int i = 0; i < frames; ++i, GameFixture.Frames(1))
				{
					if (n++ % 20 == 0)
						AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBeat, 0.4f, 1.6f);
					BubbleManager.Instance.CalculateWind(at, 0.5f, out float buoyancy, true);
				}
			}
			Blow(Vector3.zero, 40);
			// After 40 steps inside, with beats raised on steps 0 and 20, both RTPCs still read 0.
			Assert.Equal((0f, 0f), (Rtpc("WindVolume"), Rtpc("MasterLpFilter")));
			Blow(new Vector3(50f, 0f, 0f), 12);
			// Twelve steps outside leave the filter partway, between 0.1 and 0.9, rather than at
			// either end.
			Assert.InRange(Rtpc("MasterLpFilter"), 0.1f, 0.9f);
			// Back inside before the stop fades end: they no longer pull the filter down.
			Blow(Vector3.zero, 60);
			Assert.Equal(0f, Rtpc("MasterLpFilter"));
		}
		finally { Clean(made, windObject, world); }
	}

	[Fact]
	public void TempSourceFollowsItsObjectTakesEnvironmentsAndComesBackClean()
	{
		GameFixture.Boot();
		GameObject emitter = new GameObject("Emitter");
		SoundObject sound = emitter.AddComponent<SoundObject>();
		GameObject room = new GameObject("Room");
		BoxCollider roomCollider = room.AddComponent<BoxCollider>();
		roomCollider.isTrigger = true;
		AkEnvironment env = room.AddComponent<AkEnvironment>();
		try
		{
			// HandleEvent posts Hum on a separate source object that carries its own AkGameObj and
			// SphereCollider.
			sound.HandleEvent("Hum");
			GameObject source = Last("Hum").GameObject;
			AkGameObj ak = source.GetComponent<AkGameObj>();
			// The source starts with itself among its aux send objects.
			Assert.Contains(source, ak.auxSendObjects);
			// Contact between the source sphere and the room trigger is what puts the source in
			// the environment. The emitter is then moved to check that the source follows.
			Physics.Touch(source.GetComponent<SphereCollider>(), roomCollider);
			emitter.transform.position = new Vector3(3f, 0f, 0f);
			GameFixture.Frames(2); // a frame without a fixed step sends no contact
			Assert.Equal(new[] { env }, ak.m_envData.auxSendValues);
			Assert.Equal(emitter.transform.position, source.transform.position);

			// Deactivating the emitter clears the environment data and the manager's tracking at
			// once; no frame passes before the checks.
			emitter.SetActive(false);
			Assert.Empty(ak.m_envData.activeEnvironments);
			Assert.Empty(ak.m_envData.auxSendValues);
			Assert.Null(AKTempSourceManager.Instance.GetSourceFromTracked(emitter));
		}
		finally { Clean(false, emitter, room); }
	}

	[Fact]
	public void AmbientVolcanoWindStopsWithItsObjectAndRandomAudioPlaysAClip()
	{
		GameFixture.Boot();
		GameObject go = Inactive("Volcano");
		go.AddComponent<AkAmbient>().eventName = "Volcano_Wind";
		go.AddComponent<VolcanoWind>();
		go.AddComponent<AudioSource>();
		AudioClip[] pops = { new AudioClip(), new AudioClip() };
		go.AddComponent<RandomAudio>().bubblepop = pops;
		try
		{
			// Activation posts Volcano_Wind on the object itself and starts the AudioSource with
			// one of the two clips.
			go.SetActive(true);
			AkPostedEvent wind = Last("Volcano_Wind");
			Assert.True(wind.IsPlaying && wind.GameObject == go);
			AudioSource pop = go.GetComponent<AudioSource>();
			Assert.True(pop.isPlaying);
			Assert.Contains(pop.clip, pops);
			go.SetActive(false);
			Assert.False(wind.IsPlaying);
			go.SetActive(true);
			// Reactivation posts a new event rather than reviving the stopped one.
			Assert.NotSame(wind, Last("Volcano_Wind"));
		}
		finally { Clean(false, go); }
	}

	[Fact]
	public void StateListsAndSwitchesApplyOnceMusicSyncIsUp()
	{
		GameFixture.Boot();
		// waiting is true when no MusicSync exists yet, and it decides what the check after one
		// frame expects.
		bool waiting = !MusicSync.Exists;
		GameObject go = new GameObject("AudioSetup");
		AudioStateList list = go.AddComponent<AudioStateList>();
		list.m_Instructions.Add(new AudioInstruction { m_Type = AudioInstruction.Type.State, m_Group = "Biome", m_Name = "Forest" });
		list.m_Instructions.Add(new AudioInstruction { m_Type = AudioInstruction.Type.Switch, m_Group = "Floor", m_Name = "Moss" });
		list.m_Instructions.Add(new AudioInstruction { m_Type = AudioInstruction.Type.Rtpc, m_Group = "Wetness", m_Name = "0.5" });
		AudioSwitch sw = go.AddComponent<AudioSwitch>();
		sw._type = "state";
		sw._group = "Weather";
		sw._name = "Rain";
		// Removing Weather ensures that a state found after the frame came from this switch.
		AkSoundEngine.States.Remove("Weather");
		GameFixture.Frames(1);
		// Without a MusicSync, the switch holds its state back through the frame; with one, it
		// applies the state.
		Assert.Equal(!waiting, AkSoundEngine.States.ContainsKey("Weather"));
		// Creating the MusicSync here, if it was absent, releases the held instructions, and the
		// checks follow with no frame in between.
		Sync(out bool made);
		try
		{
			Assert.Equal("Forest", AkSoundEngine.States["Biome"]);
			// Switches are kept per object, keyed by the GameObject and group, while states and
			// RTPCs are global.
			Assert.Equal("Moss", AkSoundEngine.Switches[(go, "Floor")]);
			// The instruction gave the RTPC as the string "0.5", and it reads back as 0.5.
			Assert.Equal(0.5f, Rtpc("Wetness"));
			Assert.Equal("Rain", AkSoundEngine.States["Weather"]);
			Assert.Equal("Rain", MusicSync.Instance.GetState("Weather"));
		}
		finally { Clean(made, go); }
	}

	[Fact]
	public void RtpcDrivenAnimationFollowsTheMusicWithCappedDecayAndPulseLock()
	{
		MusicSync sync = Sync(out bool made);
		GameObject go = Inactive("Dancer");
		Animator animator = go.AddComponent<Animator>();
		AnimateFromRTPC anim = go.AddComponent<AnimateFromRTPC>();
		anim.m_RTPCName = "Beat_Level";
		anim.m_AnimatorParam = "level";
		anim.m_MaxDecayRate = 6f;
		RTPCAnimTrigger trigger = go.AddComponent<RTPCAnimTrigger>();
		trigger.m_RTPCSource = "Beat_Level";
		trigger.m_PulseState = "SoundTestsGlow";
		trigger.m_MaxDecayRate = 6f;
		// Starting at 0 makes the animator level below read its full value of 1.
		AkSoundEngine.SetRTPCValue("Beat_Level", 0f);
		try
		{
			go.SetActive(true);
			GameFixture.Frames(3);
			Assert.Equal(1f, animator.GetFloat("level"));
			// The trigger stays at 0 while its pulse state is locked; unlocking it brings it to 1
			// after a frame.
			Assert.Equal(0f, trigger.GetAnimationValue());
			MusicSync.UnlockPulse("SoundTestsGlow");
			GameFixture.Frames(1);
			Assert.Equal(1f, trigger.GetAnimationValue());

			// Falls at most 6 per second: one frame after the drop, 0.1 lower.
			AkSoundEngine.SetRTPCValue("Beat_Level", -48f);
			GameFixture.Frames(2);
			// The animator parameter and the trigger value show the same capped fall, since both
			// were given m_MaxDecayRate 6.
			Assert.Equal(0.9f, animator.GetFloat("level"), 3);
			Assert.Equal(0.9f, trigger.GetAnimationValue(), 3);
		}
		finally { MusicSync.LockPulse("SoundTestsGlow"); Clean(made, go); }
	}

	[Fact]
	public void WheelArpeggioSendsTheChordScaleNoteAboveANumericRoot()
	{
		MusicSync sync = Sync(out bool made);
		// The chord is set before the wheel activates. The row's lower-case dm_7 is still expected
		// to match this Dm_7 state.
		sync.SetState("Chordchanges", "Dm_7");
		GameObject go = Inactive("Wheel");
		go.AddComponent<SoundObject>();
		WheelRtpcHandler wheel = go.AddComponent<WheelRtpcHandler>();
		wheel.m_rtpc = "ArpNote";
		// A root given as a number, notes by name: E3 (64) is 14 above 50.
		wheel.m_ScaleRises.Add(new ScaleRise { m_Type = ScaleRise.ScaleRiseType.Custom, m_Chord = "dm_7", m_RootNote = "50", m_Notes = "E3", m_NotesDown = "E3" });
		try
		{
			go.SetActive(true);
			GameFixture.Frames(3);
			// The wheel posts the arpeggio event on its own during those frames, and the note is
			// set as an RTPC on that event's object.
			AkPostedEvent arp = Last("Play_JoyWheelArpPlaylist");
			Assert.Equal(14f, AkSoundEngine.ObjectRTPCs[(arp.GameObject, "ArpNote")]);
		}
		finally { Clean(made, go); }
	}

	[Fact]
	public void ChordAndSectionCuesSetTheChordStateAndMelodySuffix()
	{
		MusicSync sync = Sync(out bool made);
		GameObject go = new GameObject("Chords");
		go.AddComponent<MusicChordInformer>();
		try
		{
			// One frame lets the informer start before the music does.
			GameFixture.Frames(1);
			sync.StartGame();
			uint id = Last("Play_Music").PlayingId;
			// Cues are raised on the music's playing ID: a chord cue first, then a section cue.
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncUserCue, 0.4f, 1.6f, "Dmin_Chord");
			AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncUserCue, 0.4f, 1.6f, "PulsePatternC_01");
			Assert.Equal("Dmin_Chord", AkSoundEngine.States["Chordchanges"]);
			Assert.Equal(MusicChordInformer.ChordKey.DMIN_CHORD, MusicChordInformer.CurrentKey);
			// The section cue PulsePatternC_01 yields the suffix _MelodyForC.
			Assert.Equal("_MelodyForC", MusicChordInformer.MusicSectionMelodyPostFix);
			// With the chord at Dmin_Chord, the test expects a trigger name to gain the Dmin
			// suffix.
			Assert.Equal("HitDmin", sync.ResolveTriggerToChord("Hit"));
		}
		finally { Clean(made, go); }
	}

	[Fact]
	public void MinionPulseReachesTheNearerSpawnerFirstAndBothInTurn()
	{
		Sync(out bool made);
		MusicPulseSource pulse = null;
		MinionPulseEffect[] effects = new MinionPulseEffect[2];
		for (int i = 0; i < 2; ++i)
		{
			// Spawners sit at x = 2 and x = −6, which puts them 2 and 6 away from the pulse's
			// origin at zero.
			GameObject go = Inactive("Minion" + i, new Vector3(i == 0 ? 2f : -6f, 0f, 0f));
			go.AddComponent<CoinMinionSpawner>();
			effects[i] = go.AddComponent<MinionPulseEffect>();
			go.SetActive(true);
		}
		try
		{
			GameFixture.Frames(1);
			pulse = MusicPulseSource.CreateMinionPulse(Vector3.zero, null, 4);
			// Once the ring runs, a long frame of 2.25 beats jumps to half step 4, past the nearer
			// spawner's 2: it still fires, and the farther one (6) after it.
			GameFixture.Run(() => MusicPulseSource.ActivePulses.Contains(pulse), 60);
			// With a 1/60 s frame, this scale makes one frame 135/60 = 2.25 beats long whatever
			// the tempo, because BeatTimeLength cancels out.
			Time.timeScale = MusicSync.Instance.BeatTimeLength * 135f;
			GameFixture.Frames(1);
			// Only that one frame is long; later frames run at normal speed.
			Time.timeScale = 1f;
			int[] hitAt = { -1, -1 };
			// Records the first frame on which each effect's PulseRatio turns positive. The loop
			// stops once the farther spawner is hit or after 120 frames.
			for (int frame = 0; frame < 120 && hitAt[1] < 0; ++frame)
			{
				GameFixture.Frames(1);
				for (int i = 0; i < 2; ++i)
					if (hitAt[i] < 0 && effects[i].PulseRatio > 0f)
						hitAt[i] = frame;
			}
			Assert.True(hitAt[0] >= 0 && hitAt[1] > hitAt[0], "hit at " + hitAt[0] + ", " + hitAt[1]);
		}
		finally
		{
			// Waits, with a bound of 200, for the pulse to leave the active list so it cannot
			// reach objects built by later tests.
			GameFixture.Run(() => !MusicPulseSource.ActivePulses.Contains(pulse), 200);
			Clean(made, effects[0], effects[1]);
		}
	}
}
