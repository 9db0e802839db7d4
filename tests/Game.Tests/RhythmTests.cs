/*
 * Drives the music-pulse, RTPC, wind, stem and UI-pulse components through the booted fixture:
 * each test builds its objects by hand, steps frames and asserts on the resulting state. Objects a
 * test makes go into a list that Clean destroys in a finally block. Children made under a parent
 * are left out of that list and are removed with the parent. Beat-driven tests start their own
 * MusicSync with Music and then call Beats, which pushes beat callbacks at the returned playing id
 * between engine steps, so pulses only advance while Beats is running.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class RhythmTests
{
	/// <summary>
	/// Logs the order of the two pulse callbacks, so a test can check that the pre-trigger arrives
	/// before the hit.
	/// </summary>
	class Recorder : MusicPulseResponse
	{
		public List<string> Calls = new List<string>();
		public override void OnPreTrigger(MusicPulseSource source, int note) { Calls.Add("pre"); }
		public override void OnTrigger(MusicPulseSource source, int note) { Calls.Add("hit"); }
	}

	// The MusicSync the jobs go through: the world's own if one is up, else one made here.
	static MusicSync Sync(List<Object> made)
	{
		GameFixture.Boot();
		// A MusicSync created here is put in the list, so Clean removes it. An existing one is
		// returned without being listed and outlives the test.
		if (!MusicSync.Exists)
			made.Add(new GameObject("RhythmMusic").AddComponent<MusicSync>().gameObject);
		return MusicSync.Instance;
	}

	static void Clean(List<Object> parts)
	{
		// Unity's overloaded bool on Object skips entries already destroyed, such as a component
		// the test removed itself before calling Clean.
		foreach (Object part in parts)
			if (part)
				Object.DestroyImmediate(part is Component c ? c.gameObject : part);
		// One frame is stepped after the destruction, so the next test starts after it has run.
		GameFixture.Frames(1);
	}

	// A MusicSync of the test's own with its music started; Beats raises a beat every 0.4 s.
	static uint Music(List<Object> made, out MusicSync sync)
	{
		GameFixture.Boot();
		GameObject go = new GameObject("RhythmMusic");
		made.Add(go);
		sync = go.AddComponent<MusicSync>();
		sync.m_MainTrackBarLength = 4;
		sync.StartGame();
		// StartGame posts Play_Music. The playing id of the last such event is the one Beats must
		// address for its callbacks to reach this music.
		return AkSoundEngine.PostedEvents.FindLast(e => e.Name == "Play_Music").PlayingId;
	}

	/// <summary>
	/// Steps the engine up to max times, stopping early once until holds. A beat callback carrying
	/// 0.4 and 1.6 is raised on id every 24 steps (steps 0, 24, 48, ...), so the default 240 steps
	/// give at most 10 beats. until is checked again at the end, so the result says whether the
	/// condition was met within the budget, not how many steps ran.
	/// </summary>
	static bool Beats(uint id, System.Func<bool> until, int max = 240)
	{
		for (int i = 0; i < max && !until(); ++i)
		{
			if (i % 24 == 0)
				AkSoundEngine.RaiseMusicCallback(id, AkCallbackType.AK_MusicSyncBeat, 0.4f, 1.6f);
			EngineLoop.Step();
		}
		return until();
	}

	/// <summary>
	/// With a parent the new object is not listed, since destroying the parent removes it; without
	/// one it goes into made.
	/// </summary>
	static T Make<T>(List<Object> made, string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent)
			go.transform.SetParent(parent, false);
		else
			made.Add(go);
		return go.AddComponent<T>();
	}

	// A wind volume under a bubble world (the volumes register with its BubbleManager).
	static WindVolume Wind(List<Object> made, out GameObject world)
	{
		world = new GameObject("WindWorld");
		// The world stays inactive while its managers are added, so m_RunOnThread is already false
		// and both components are in place before it first wakes.
		world.SetActive(false);
		made.Add(world);
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		world.SetActive(true);
		GameObject go = new GameObject("Wind");
		// The wind object is returned inactive so each test can add its own components and then
		// activate it.
		go.SetActive(false);
		go.transform.SetParent(world.transform, false);
		go.AddComponent<BoxCollider>().isTrigger = true;
		return go.AddComponent<WindVolume>();
	}

	/// <summary>
	/// The tag decides how the zones treat the body. The default makes it the player; the tests
	/// also use Brick and Untagged.
	/// </summary>
	static SphereCollider Player(List<Object> made, string tag = "Player")
	{
		SphereCollider body = Make<SphereCollider>(made, "Body");
		body.gameObject.tag = tag;
		return body;
	}

	[Fact]
	public void ProximityZonesShareOneLightPulseAndLockOnlyWhatTheyUnlocked()
	{
		List<Object> made = new List<Object>();
		MusicSync sync = Sync(made);
		// Only Root is listed. The counter sits under Root and the zones sit under the counter, so
		// all of them go with Root.
		LightCounter counter = Make<LightCounter>(made, "Puzzle", Make<Transform>(made, "Root"));
		ProximityPulseState a = Make<ProximityPulseState>(made, "ZoneA", counter.transform);
		ProximityPulseState b = Make<ProximityPulseState>(made, "ZoneB", counter.transform);
		// Both zones unlock the same pulse state, so it must stay unlocked while either zone still
		// holds the player.
		a.m_PulseState = b.m_PulseState = "RhythmZone";
		SphereCollider areaA = a.gameObject.AddComponent<SphereCollider>();
		BoxCollider boxB = b.gameObject.AddComponent<BoxCollider>();
		areaA.isTrigger = boxB.isTrigger = true;
		SphereCollider body = Player(made);
		try
		{
			GameFixture.Frames(1);
			Assert.Equal(25f, areaA.radius); // no lights: the sphere stays around the zone
			Physics.Touch(areaA, body);
			Physics.Touch(boxB, body);
			GameFixture.Frames(2);
			Assert.True(sync.IsPulseUnlocked("RhythmZone"));
			// Leaving A while still inside B keeps the state unlocked.
			Physics.Separate(areaA, body);
			GameFixture.Frames(2);
			Assert.True(sync.IsPulseUnlocked("RhythmZone"));
			// A zone turned off after the player left must not take the other zone's entry.
			a.gameObject.SetActive(false);
			Assert.True(sync.IsPulseUnlocked("RhythmZone"));
			// Only when the player also leaves B, with A already inactive, is the state locked
			// again.
			Physics.Separate(boxB, body);
			GameFixture.Frames(2);
			Assert.False(sync.IsPulseUnlocked("RhythmZone"));
		}
		finally { Clean(made); }
	}

	[Fact]
	public void TriggerVolumesSharingAnRtpcAddTheirOccupantsOnTheMusicObject()
	{
		List<Object> made = new List<Object>();
		MusicSync sync = Sync(made);
		// The manager sits on the music object, so the RTPC is set there.
		RTPCTriggerVolumeManager manager = sync.gameObject.AddComponent<RTPCTriggerVolumeManager>();
		manager.m_RTPC = "RhythmCrowd";
		// Occupant counts from 1 to 3 are mapped onto values from 10 to 20. Three bodies across
		// both volumes give 20. After one leaves, two give 10 + (2 − 1) / (3 − 1) × 10 = 15, as
		// asserted below.
		manager.m_MinCollection = 1;
		manager.m_MaxCollection = 3;
		manager.m_MinValue = 10;
		manager.m_MaxValue = 20;
		// Listed so Clean sees it, but the finally block destroys it first. Clean then skips it,
		// which leaves the shared music object it sits on in place.
		made.Add(manager);
		var zones = new List<BoxCollider>();
		for (int i = 0; i < 2; ++i)
		{
			BoxCollider zone = Make<BoxCollider>(made, "Volume" + i);
			zone.isTrigger = true;
			zone.gameObject.AddComponent<OnTriggerCollector>();
			zone.gameObject.AddComponent<RTPCTriggerVolume>().m_RTPC = "RhythmCrowd";
			zones.Add(zone);
		}
		RTPCSetter setter = Make<RTPCSetter>(made, "Setter");
		setter.m_RTPC = "RhythmFixed";
		setter.m_Value = 0.75f;
		SphereCollider p1 = Player(made), p2 = Player(made), p3 = Player(made);
		try
		{
			GameFixture.Frames(1);
			// The setter applies its global value on its own within one frame.
			Assert.Equal(0.75f, AkSoundEngine.GlobalRTPCs["RhythmFixed"]);
			Physics.Touch(zones[0], p1);
			Physics.Touch(zones[0], p2);
			Physics.Touch(zones[1], p3);
			GameFixture.Frames(2);
			Assert.Equal(20f, AkSoundEngine.GlobalRTPCs["RhythmCrowd"]);
			Physics.Separate(zones[0], p1);
			GameFixture.Frames(2);
			Assert.Equal(15f, AkSoundEngine.GlobalRTPCs["RhythmCrowd"]);
		}
		finally { Object.DestroyImmediate(manager); Clean(made); }
	}

	[Fact]
	public void TriggerZonePreTriggersThenTriggersItsResponderAndResponsesAct()
	{
		List<Object> made = new List<Object>();
		uint id = Music(made, out _);
		GameObject rock = new GameObject("Rock");
		rock.SetActive(false);
		made.Add(rock);
		// The responder type is set while the rock is inactive, before its components wake.
		rock.AddComponent<MusicPulseResponder>().m_ObjectType = "RhythmRock";
		Recorder rec = rock.AddComponent<Recorder>();
		Rigidbody rb = rock.AddComponent<Rigidbody>();
		rb.useGravity = false;
		// The pre-trigger push along x and the hit push along y add up to the (1, 2, 0) velocity
		// checked below. Gravity is off, so nothing else moves the body.
		PhysicsPulseResponse push = rock.AddComponent<PhysicsPulseResponse>();
		push.m_Body = rb;
		push.m_PreForce = new Vector3(1, 0, 0);
		push.m_Force = new Vector3(0, 2, 0);
		ParticleSystem sparks = rock.AddComponent<ParticleSystem>();
		rock.AddComponent<ParticlePlayResponder>().m_Particles = sparks;
		BoxCollider area = Make<BoxCollider>(made, "Area", rock.transform);
		area.isTrigger = true;
		area.gameObject.AddComponent<PulseResponderOnTrigger>();
		SphereCollider body = Player(made);
		try
		{
			rock.SetActive(true);
			GameFixture.Frames(1);
			Physics.Touch(area, body);
			Assert.True(Beats(id, () => rec.Calls.Count >= 2));
			Assert.Equal(new[] { "pre", "hit" }, rec.Calls);
			Assert.Equal(new Vector3(1, 2, 0), rb.velocity);
			Assert.True(sparks.isPlaying);
			// A second entrant changes nothing; the last one out triggers again.
			SphereCollider other = Player(made);
			Physics.Touch(area, other);
			// These 60 steps raise beats on steps 0, 24 and 48, giving the zone chances to
			// trigger, yet the count must stay at 2.
			Beats(id, () => false, 60);
			Assert.Equal(2, rec.Calls.Count);
			Physics.Separate(area, body);
			Physics.Separate(area, other);
			Assert.True(Beats(id, () => rec.Calls.Count >= 4));
		}
		finally { Clean(made); }
	}

	[Fact]
	public void StemPlaysWhileItsKeysArePluggedShowsItsOrbsAndWindsDownABarAfterAnUnplug()
	{
		List<Object> made = new List<Object>();
		uint id = Music(made, out _);
		GameObject go = new GameObject("Stem");
		go.SetActive(false);
		made.Add(go);
		// Body is the stem's only child before orbs appear, and it is expected to be the last one
		// left.
		new GameObject("Body").transform.SetParent(go.transform, false);
		MusicStemSource stem = go.AddComponent<MusicStemSource>();
		stem.m_SkyBallPrefab = Program.Prefab("RhythmOrb");
		stem.m_RequiredKeys = 2;
		stem.m_MaximumBeats = 8; // two orbs of 4 beats
		Object k1 = Make<Transform>(made, "Key1"), k2 = Make<Transform>(made, "Key2");
		try
		{
			go.SetActive(true);
			stem.AddKey(k1);
			// Adding the same key twice still counts as one key, so one key out of two leaves the
			// stem silent.
			stem.AddKey(k1);
			Assert.False(stem.IsPlaying);
			stem.AddKey(k2);
			Assert.True(stem.IsPlaying && stem.IsPermanent);
			Assert.True(Beats(id, () => stem.Activation > 0.9f, 120));
			// Body plus the two orbs.
			Assert.Equal(3, go.transform.childCount);

			stem.RemoveKey(k1);
			Assert.False(stem.IsPermanent);
			// RemoveKey drops the stem below its two keys. It is expected to stop within five
			// beats, and its orbs are expected to be gone within 400 more frames.
			Assert.True(Beats(id, () => !stem.IsPlaying, 24 * 5));
			Assert.True(GameFixture.Run(() => go.transform.childCount == 1, 400));
			Assert.Equal("Body", go.transform.GetChild(0).name);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void WindFollowsItsPatternOnMusicQuartersFromTheParentsOverride()
	{
		List<Object> made = new List<Object>();
		uint id = Music(made, out _);
		WindVolume wind = Wind(made, out GameObject world);
		// The parent's WindParams override supplies the z value of 5 that the blowing steps of the
		// pattern take.
		world.AddComponent<WindParams>().m_WindOverride = new Vector3(0, 0, 5);
		GameObject go = wind.gameObject;
		WindIntervals gusts = go.AddComponent<WindIntervals>();
		gusts.m_BeatsToWait = 1;
		// With one beat to wait, the pattern true, false, false repeats. seen records z only when
		// it changes, so the run should read 5, 0, 5, 0.
		gusts.m_Pattern = new List<bool> { true, false, false };
		ParticleSystem dust = go.AddComponent<ParticleSystem>();
		// m_PFX points at the wind object itself, whose particle system is expected to end with
		// emission off.
		gusts.m_PFX = go;
		try
		{
			go.SetActive(true);
			var seen = new List<float>();
			Beats(id, () => { if (seen.Count == 0 || seen[seen.Count - 1] != wind.m_Wind.z) seen.Add(wind.m_Wind.z); return seen.Count >= 4; }, 24 * 6);
			Assert.Equal(new[] { 5f, 0f, 5f, 0f }, seen);
			Assert.False(dust.emission.enabled);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void TimedWindBlowsAndRestsInCyclesAndABrickStopsItWhileInside()
	{
		List<Object> made = new List<Object>();
		GameFixture.Boot();
		WindVolume wind = Wind(made, out _);
		GameObject go = wind.gameObject;
		wind.m_Wind = new Vector3(3, 0, 0);
		TimedWind timed = go.AddComponent<TimedWind>();
		// Half a second on, then half a second off.
		timed.m_WindOnTime = timed.m_WindOffTime = 0.5f;
		timed.m_PFX = go;
		ParticleSystem dust = go.AddComponent<ParticleSystem>();
		timed.m_PrefabToInstantiate = Program.Prefab("RhythmLeaf");
		timed.m_InstaniatePosition = go;
		BoxCollider gate = Make<BoxCollider>(made, "Gate");
		gate.gameObject.SetActive(false);
		gate.isTrigger = true;
		gate.gameObject.AddComponent<WindStopStart>().m_WindObject = go;
		SphereCollider brick = Player(made, "Brick");
		try
		{
			go.SetActive(true);
			GameFixture.Frames(1);
			// Before StartTheThing, the timed wind has cleared the authored (3, 0, 0).
			Assert.Equal(Vector3.zero, wind.m_Wind);
			// m_IsClose must be set for the cycle to run. Clearing it later lets the cycle finish
			// with the wind at zero.
			timed.m_IsClose = true;
			timed.StartTheThing();
			Assert.Equal(new Vector3(3, 0, 0), wind.m_Wind);
			Assert.True(dust.emission.enabled);
			Assert.True(GameFixture.Run(() => wind.m_Wind == Vector3.zero, 60));
			Assert.False(dust.emission.enabled);
			Assert.True(GameFixture.Run(() => wind.m_Wind != Vector3.zero, 60));
			// After an on phase, an off phase and a second on phase, two leaf prefab instances are
			// expected under the wind object.
			Assert.Equal(2, go.transform.childCount);
			timed.m_IsClose = false;
			Assert.True(GameFixture.Run(() => !timed.m_IsDoingStuff, 120));
			Assert.Equal(Vector3.zero, wind.m_Wind);

			// The gate keeps the wind it found at its start and brings it back when the brick leaves.
			wind.m_Wind = new Vector3(3, 0, 0);
			// The gate is activated only after the wind is set again, so (3, 0, 0) is the value it
			// finds at its start.
			gate.gameObject.SetActive(true);
			GameFixture.Frames(1);
			Physics.Touch(gate, brick);
			GameFixture.Frames(2);
			Assert.Equal(Vector3.zero, wind.m_Wind);
			Physics.Separate(gate, brick);
			GameFixture.Frames(2);
			Assert.Equal(new Vector3(3, 0, 0), wind.m_Wind);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void LilyPadSleepsItsResponderWhileSomethingSitsOnItAndPulsesTurnSnailsAndOscillators()
	{
		List<Object> made = new List<Object>();
		Music(made, out _);
		GameObject pad = new GameObject("Pad");
		pad.SetActive(false);
		made.Add(pad);
		MusicPulseResponder responder = pad.AddComponent<MusicPulseResponder>();
		Rigidbody rb = pad.AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.angularDrag = 0;
		SnailPulseResponse snail = pad.AddComponent<SnailPulseResponse>();
		snail.m_Body = rb;
		snail.m_ForceMode = ForceMode.VelocityChange;
		// The pre-torque curve is flat zero. The hit torque holds 50 for 0.1 s and falls to 0 at
		// 0.2 s, so the spin stops growing after that. With no angular drag and no gravity, the
		// spin then stays constant.
		snail.m_PreTorqueCurve = new AnimationCurve(new Keyframe(0, 0));
		snail.m_TorqueCurve = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.1f, 50), new Keyframe(0.2f, 0));
		GameObject lamp = new GameObject("Lamp");
		lamp.transform.SetParent(pad.transform, false);
		lamp.AddComponent<Light>();
		OscillatorResponse osc = pad.AddComponent<OscillatorResponse>();
		osc.m_Oscillator = lamp.AddComponent<LightOscillator>();
		osc.m_Duration = 0.3f;
		BoxCollider seat = Make<BoxCollider>(made, "Seat", pad.transform);
		seat.isTrigger = true;
		seat.gameObject.AddComponent<LilyPadPrototype>().m_Particles = seat.gameObject.AddComponent<ParticleSystem>();
		SphereCollider frog = Player(made, "Untagged");
		try
		{
			pad.SetActive(true);
			GameFixture.Frames(1);
			// Calling the responder directly with a null source bypasses the music. The
			// pre-trigger switches the oscillator to half-beat frequency. After its 0.3 s
			// duration, the oscillator response leaves NumQuantisations.
			responder.PreTrigger(null, -1, false);
			Assert.Equal(BeatQuantisation.Half, osc.m_Oscillator.m_Frequency);
			responder.Trigger(null, -1, false);
			GameFixture.Frames(30);
			float spin = rb.angularVelocity.y;
			Assert.True(spin > 1f);
			GameFixture.Frames(10);
			Assert.Equal(spin, rb.angularVelocity.y);
			Assert.Equal(BeatQuantisation.NumQuantisations, osc.m_Oscillator.m_Frequency);

			// Even an untagged body on the seat plays the seat's particles and disables the
			// responder, so a trigger sent meanwhile adds no spin.
			Physics.Touch(seat, frog);
			GameFixture.Frames(2);
			Assert.True(seat.GetComponent<ParticleSystem>().isPlaying);
			Assert.False(responder.enabled);
			responder.Trigger(null, -1, false);
			GameFixture.Frames(20);
			Assert.Equal(spin, rb.angularVelocity.y);
			Physics.Separate(seat, frog);
			GameFixture.Frames(2);
			Assert.True(responder.enabled);

			// From a force source the push takes the force mode too.
			snail.m_ForceSource = lamp.transform;
			responder.Trigger(null, -1, false);
			GameFixture.Frames(30);
			// With VelocityChange and a source transform, the push is expected to move the body
			// faster than 5 units a second.
			Assert.True(rb.velocity.magnitude > 5f);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void MetronomeTicksEachBeatAndTheLoadingTextPulsesInRealTime()
	{
		List<Object> made = new List<Object>();
		GameFixture.Boot();
		GameObject go = new GameObject("Metronome");
		go.SetActive(false);
		made.Add(go);
		go.AddComponent<Metronome>().m_BPM = 120;
		UnityEngine.UI.Text text = Make<UnityEngine.UI.Text>(made, "Loading");
		LoadingPulse pulse = text.gameObject.AddComponent<LoadingPulse>();
		pulse.m_Target = text;
		pulse.m_Freq = 2f;
		try
		{
			go.SetActive(true);
			Metronome metronome = go.GetComponent<Metronome>();
			int ticks = 0;
			bool was = false;
			float low = 1, high = 0;
			// The for step runs one frame after each sample, so 120 samples cover 120 frames.
			for (int i = 0; i < 120; ++i, GameFixture.Frames(1))
			{
				// Only a change of m_TickActive from false to true is counted, so a tick held over
				// several frames counts once.
				if (metronome.m_TickActive && !was)
					ticks++;
				was = metronome.m_TickActive;
				low = Mathf.Min(low, text.color.a);
				high = Mathf.Max(high, text.color.a);
			}
			Assert.InRange(ticks, 4, 5); // 2 s at 2 beats a second
			// At m_Freq 2 the text alpha is expected to swing between about 0.5 and 1.
			Assert.InRange(low, 0.5f, 0.55f);
			Assert.InRange(high, 0.95f, 1f);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void MusicSoundObjectSendsItsEventsAndValuesThroughTheMusic()
	{
		List<Object> made = new List<Object>();
		Music(made, out MusicSync sync);
		MusicSoundObject sound = Make<MusicSoundObject>(made, "Voice");
		try
		{
			// All three calls are expected to reach the sound engine on the MusicSync's object
			// rather than the voice object. The int argument arrives as the float 3.
			sound.HandleEvent("Rhythm_Hum");
			sound.HandleIntEvent("RhythmInt", 3, 0f);
			sound.HandleFloatEvent("RhythmFloat", 0.5f, 0f);
			Assert.Same(sync.gameObject, AkSoundEngine.PostedEvents.FindLast(e => e.Name == "Rhythm_Hum").GameObject);
			Assert.Equal(3f, AkSoundEngine.ObjectRTPCs[(sync.gameObject, "RhythmInt")]);
			Assert.Equal(0.5f, AkSoundEngine.ObjectRTPCs[(sync.gameObject, "RhythmFloat")]);
		}
		finally { Clean(made); }
	}
}
