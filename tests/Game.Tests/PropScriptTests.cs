/*
 * Exercises gameplay prop components end to end through the test fixture. Each test builds
 * throwaway game objects with colliders and components, then drives contacts with Touch or sends
 * messages. It steps frames and asserts on the player statuses, physics, lights or UI text that
 * result. Tests that need a player call Player, which boots the fixture and makes sure session 0
 * exists; ids get a random per-run suffix so flags left on the shared player data by earlier runs
 * cannot make an assertion pass. Every test tears its objects down in a finally block, so a failed
 * assertion does not leave objects behind for later tests.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;

public class PropScriptTests
{
	/// <summary>
	/// Starts or ends contact between the two objects' colliders. It then steps two frames so the
	/// trigger callbacks, and whatever they changed, are visible before the caller asserts. Both
	/// objects are expected to carry a Collider.
	/// </summary>
	static void Touch(GameObject a, GameObject b, bool touch = true)
	{
		if (touch) Physics.Touch(a.GetComponent<Collider>(), b.GetComponent<Collider>());
		else Physics.Separate(a.GetComponent<Collider>(), b.GetComponent<Collider>());
		GameFixture.Frames(2);
	}

	/// <summary>Player 0, joined on pad two as the press-start menu does, if no player is there yet.</summary>
	static PlayerSession Player()
	{
		GameFixture.Boot();
		// A player is joined only when slot 0 is empty, so tests sharing the booted fixture reuse
		// one session instead of joining again.
		if (PlayerSessionManager.GetPlayer(0) == null)
			PadPlayer();
		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		Assert.NotNull(player);
		return player;
	}

	/// <summary>
	/// Reads completion through the status name ClubActions builds from the action id, so each
	/// check looks at the same flag the action components set.
	/// </summary>
	static bool Done(string id) { return BubblesGame.GetPlayerStatus(ClubActions.StatusName(id)); }

	[Fact]
	public void ClubActionsCompleteOnTouchAnimationEventAndHeldStatuses()
	{
		// Eight hex characters of a fresh GUID make every action and status name in this test
		// unique to this run.
		string run = System.Guid.NewGuid().ToString("N").Substring(0, 8);
		PlayerSession player = Player();
		// Only body is tagged Player; other is an untagged control. The status object starts
		// inactive so its component is fully configured before it first enables.
		GameObject body = Obj("PsBody", 0.5f, tag: "Player"), other = Obj("PsOther", 0.5f), trig = Obj("ActionTrigger", 1f), anim = Obj("ActionAnim"), status = Obj("ActionStatus", active: false);
		trig.AddComponent<ClubActionOnTrigger>().m_ActionId = "t" + run;
		anim.AddComponent<ClubActionOnAnimation>();
		ClubActionOnStatus onStatus = status.AddComponent<ClubActionOnStatus>();
		onStatus.m_ActionId = "s" + run;
		onStatus.m_Statuses = new List<string> { "A" + run, "B" + run };
		try
		{
			Touch(trig, other);
			Assert.False(Done("t" + run)); // only the player completes it
			Touch(trig, body);
			Assert.True(Done("t" + run));
			// The animation variant completes whatever id arrives as the message argument, with no
			// id set on the component.
			anim.SendMessage("TriggerCompleteAction", "a" + run);
			Assert.True(Done("a" + run));

			// The status watcher is assigned to player 0 before it is activated and before any
			// listed status is added.
			player.AssignGameObject(status);
			status.SetActive(true);
			player.Data.AddStatus("A" + run, PlayerData.StatusLifetime.Eternity);
			// Ninety frames is long enough that a completion from holding a single status would
			// already have shown up.
			GameFixture.Frames(90);
			Assert.False(Done("s" + run)); // one of two statuses held
			player.Data.AddStatus("B" + run, PlayerData.StatusLifetime.Eternity);
			// Waits up to 120 frames for the second status to complete the action.
			Assert.True(GameFixture.Run(() => Done("s" + run), 120));
		}
		finally
		{
			Kill(body, other, trig, anim, status);
		}
	}

	[Fact]
	public void StatusGiverGrantsAStatusAndActionWhenAStatCrossesItsValue()
	{
		string run = System.Guid.NewGuid().ToString("N").Substring(0, 8);
		PlayerSession player = Player();
		// Starts the stat at 9, already above the rule's value of 3, so only the reset on enable
		// can bring it to 0 in the next assertion.
		player.Data.Set("Stat" + run, 9);
		GameObject go = Obj("StatusGiver", active: false);
		StatusGiver giver = go.AddComponent<StatusGiver>();
		// No comparison is set here, and the assertions show it fires when the stat rises above
		// m_Value; it also grants action g and resets its stat when enabled.
		giver.m_Rules.Add(new StatusGiver.Rule { m_Stat = "Stat" + run, m_Status = "Big" + run, m_Value = 3f, m_ActionId = "g" + run, m_ResetOnAwake = true });
		// A non-permanent Lesser rule on a stat that is never set before enable; the assertions
		// show it reads as 0 there, so 0 < 2 grants Small at once.
		giver.m_Rules.Add(new StatusGiver.Rule { m_Stat = "Low" + run, m_Status = "Small" + run, m_Comparison = StatusGiver.Comparison.Lesser, m_Value = 2f, m_Permanent = false, m_Lifetime = PlayerData.StatusLifetime.Eternity });
		try
		{
			go.SetActive(true);
			// Trace: 9 is reset to 0 on enable, and 0 is not above 3, so Big must be absent after
			// 30 frames.
			Assert.Equal(0, player.Data.GetInt("Stat" + run)); // reset on enable
			GameFixture.Frames(30);
			Assert.False(player.Data.HasStatus("Big" + run));
			Assert.True(player.Data.HasStatus("Small" + run)); // 0 < 2
			// 4 > 3 now grants Big and action g, while Low at 5 is no longer below 2, so Small is
			// taken back.
			player.Data.Set("Stat" + run, 4);
			player.Data.Set("Low" + run, 5f);
			GameFixture.Frames(30);
			Assert.True(player.Data.HasStatus("Big" + run));
			Assert.True(Done("g" + run));
			Assert.False(player.Data.HasStatus("Small" + run)); // not permanent: taken back
			Assert.Single(giver.m_Subjects); // the permanent rule fired once and was dropped
		}
		finally
		{
			Kill(go);
		}
	}

	[Fact]
	public void PuzzleLightsSwitchAndPopOnlyWhileUnlit()
	{
		// The light is a child of root with a radius-1 trigger; the bubble carries the Bubble tag
		// the light reacts to.
		GameObject root = Obj("PsLightRoot"), lightObj = Obj("PsLight", 1f, parent: root), bubbleObj = Obj("PsBubble", 0.5f, tag: "Bubble");
		// The bubble's collider is made solid, so only the light side is a trigger.
		bubbleObj.GetComponent<Collider>().isTrigger = false;
		bubbleObj.AddComponent<Bubble>();
		LightActivator light = lightObj.AddComponent<LightActivator>();
		LightActivatorPop pop = lightObj.AddComponent<LightActivatorPop>();
		PuzzleLightSwitch sw = root.AddComponent<PuzzleLightSwitch>();
		sw.m_PuzzleLightActivator = light;
		Collider col = lightObj.GetComponent<Collider>();
		try
		{
			GameFixture.Frames(1);
			// The switch reports 0 while its activator is unlit and 1 once a bubble has lit it.
			Assert.Equal(0f, sw.GetAnimationValue());
			// While unlit, popping down disables the light's collider and popping up enables it
			// again.
			pop.TriggerPopDown();
			Assert.False(col.enabled);
			pop.TriggerPopUp();
			Assert.True(col.enabled);
			Touch(lightObj, bubbleObj);
			Assert.True(GameFixture.Run(() => light.IsOn, 60));
			Assert.Equal(1f, sw.GetAnimationValue());
			Assert.True(pop.IsOn());
			pop.TriggerPopDown(); // a lit light stays where it is
			Assert.True(col.enabled);
		}
		finally
		{
			Kill(root, bubbleObj);
		}
	}

	[Fact]
	public void LightsFollowThePlayersBubbleCountAndTheirEvent()
	{
		PlayerSession player = Player();
		// One oscillator child is active and one inactive; the inactive one must keep its default
		// frequency when the event fires.
		GameObject go = Obj("PsCountLight"), lit = Obj("Osc", parent: go), unlit = Obj("OscOff", parent: go, active: false);
		LightBrightnessOnBubbleCount count = go.AddComponent<LightBrightnessOnBubbleCount>();
		count.m_Light = go.AddComponent<Light>();
		LightOscillator on = lit.AddComponent<LightOscillator>(), off = unlit.AddComponent<LightOscillator>();
		LightOscillatorOnEvent onEvent = go.AddComponent<LightOscillatorOnEvent>();
		onEvent.m_EventName = "Pulse";
		onEvent.m_Frequency = BeatQuantisation.Beat;
		onEvent.m_Amplitude = 0.7f;
		// The bubble count lives on shared player data, so the old value is saved here and
		// restored in finally.
		int before = player.Data.GetInt("CurrentBubbleCount");
		try
		{
			player.Data.Set("CurrentBubbleCount", 1000);
			// Range before the object is assigned to a player, compared after ten frames to show
			// nothing changed.
			float unclaimed = count.m_Light.range;
			GameFixture.Frames(10);
			Assert.Equal(unclaimed, count.m_Light.range); // not claimed: left alone
			player.AssignGameObject(go);
			GameFixture.Frames(30);
			float range = count.m_Light.range;
			// With 1000 bubbles the range starts between 6.5 and 30 after 30 frames. It keeps
			// rising by at least 1 over the next 60 frames, up to 30.5, and intensity ends above
			// 2.55.
			Assert.InRange(range, 6.5f, 30f);
			GameFixture.Frames(60);
			Assert.InRange(count.m_Light.range, range + 1f, 30.5f);
			Assert.True(count.m_Light.intensity > 2.55f);

			// An event under a different name must not touch the oscillators; only "Pulse" applies
			// the configured frequency and amplitude.
			onEvent.OnEvent("Other");
			Assert.NotEqual(0.7f, on.m_DefaultAmplitude);
			onEvent.OnEvent("Pulse");
			Assert.Equal(BeatQuantisation.Beat, on.m_Frequency);
			Assert.Equal(0.7f, on.m_DefaultAmplitude);
			Assert.Equal(BeatQuantisation.NumQuantisations, off.m_Frequency); // inactive: untouched
		}
		finally
		{
			player.Data.Set("CurrentBubbleCount", before);
			Kill(go);
		}
	}

	/// <summary>
	/// Adds a Rigidbody without gravity, so bodies stay where they are placed and any velocity the
	/// assertions see comes only from the component under test.
	/// </summary>
	static Rigidbody Body(GameObject go)
	{
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.useGravity = false;
		return rb;
	}

	[Fact]
	public void PhysicalPropsSeekStraightenFreeSlideAndDropFruit()
	{
		GameObject seekerGo = Obj("PsSeeker", 2f), target = Obj("PsTarget", 0.5f, tag: "Key"), other = Obj("PsOther", 0.5f);
		// The target sits 5 right of and 3 above the seeker, so the later check shows the seeker
		// moves along x but not along y.
		target.transform.position = new Vector3(5f, 3f, 0f);
		ObjectSeeker seeker = seekerGo.AddComponent<ObjectSeeker>();
		seeker.m_Seeker = Body(seekerGo);
		seeker.m_TargetTag = "Key";
		GameObject rbGo = Obj("PsFreed", 0.5f, tag: "RigidBody"), changer = Obj("PsChanger", 1f);
		Rigidbody frozen = Body(Obj("PsFrozen"));
		frozen.constraints = RigidbodyConstraints.FreezeAll;
		changer.AddComponent<RBRotatingChanger>().m_RBObject = frozen.gameObject;
		GameObject straight = Obj("PsStraight"), slider = Obj("PsSlider");
		straight.AddComponent<RBStraightener>();
		LinearPhysicalSwitch sw = slider.AddComponent<LinearPhysicalSwitch>();
		sw.m_FullOffset = new Vector3(0f, 2f, 0f);
		sw.m_ZeroOffsetOutput = 1f;
		sw.m_FullOffsetOutput = 3f;
		try
		{
			GameFixture.Frames(1);
			Touch(seekerGo, other);
			Assert.Equal(Vector3.zero, seeker.m_Seeker.velocity); // untagged: ignored
			Touch(seekerGo, target);
			GameFixture.Frames(5);
			Vector3 v = seeker.m_Seeker.velocity;
			Assert.True(v.x > 0f && Mathf.Abs(v.y) < 1e-4f); // towards it, never above itself
			// Ending contact stops the seeking: the velocity captured now must be unchanged five
			// frames later.
			Touch(seekerGo, target, false);
			v = seeker.m_Seeker.velocity;
			GameFixture.Frames(5);
			Assert.Equal(v, seeker.m_Seeker.velocity); // let go

			// The changer unfreezes its body only when a RigidBody-tagged object enters; the
			// untagged one leaves FreezeAll in place.
			Touch(changer, other);
			Assert.Equal(RigidbodyConstraints.FreezeAll, frozen.constraints);
			Touch(changer, rbGo);
			Assert.Equal(RigidbodyConstraints.None, frozen.constraints);

			// Disabling the straightener returns its object to the origin with no rotation,
			// whatever transform it had.
			straight.transform.position = new Vector3(1f, 2f, 3f);
			straight.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			straight.GetComponent<RBStraightener>().enabled = false;
			Assert.Equal(Vector3.zero, straight.transform.position);
			Assert.Equal(Quaternion.identity, straight.transform.rotation);

			// The linear switch adds a ConfigurableJoint to its own object.
			Assert.NotNull(slider.GetComponent<ConfigurableJoint>());
			// Output runs from 1 at zero offset to 3 at the full offset (0, 2, 0); moving to y = 1
			// is half of that offset, so 1 + 0.5 × 2 = 2.
			Assert.Equal(1f, sw.GetAnimationValue());
			slider.transform.position = new Vector3(0f, 1f, 0f);
			Assert.Equal(2f, sw.GetAnimationValue(), 4);
		}
		finally
		{
			Kill(seekerGo, target, other, rbGo, changer, frozen, straight, slider);
		}
	}

	[Fact]
	public void HitTreeDropsItsFruitOnceWhenMovedFastEnough()
	{
		GameFixture.Boot();
		GameObject world = Obj("PsWorld");
		// The world carries a ThreadManager with m_RunOnThread off and a BubbleManager for the
		// spawner to work against.
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		GameObject fruit = Program.Prefab("PsFruit");
		// The prefab may already have been set up by an earlier run, so the collider, body and
		// Bubble are added only when missing.
		if (fruit.GetComponent<Bubble>() == null)
		{
			fruit.AddComponent<SphereCollider>().radius = 0.5f;
			Body(fruit);
			fruit.AddComponent<Bubble>().m_SizeVariation = 0f;
		}
		GameObject tree = Obj("PsTree", parent: world);
		// The tree sits at y = 150 so that cleanup can kill every bubble above 140, which removes
		// only this test's fruit.
		tree.transform.position = new Vector3(0f, 150f, 0f);
		Rigidbody rb = Body(tree);
		BubbleSpawner spawner = tree.AddComponent<BubbleSpawner>();
		spawner.m_BubblePrefab = fruit;
		spawner.m_ContinuousSpawn = false;
		SpawnWhenHit hit = tree.AddComponent<SpawnWhenHit>();
		hit.m_rb = rb;
		hit.m_FruitCount = 3;
		hit.m_FakeFruit = Obj("PsFake", parent: tree);
		try
		{
			GameFixture.Frames(1);
			// The spawner starts disabled and spawns only when the tree is hit.
			Assert.False(spawner.enabled);
			rb.velocity = new Vector3(0f, 5f, 0.5f); // only the horizontal speed counts
			GameFixture.Frames(3);
			Assert.Equal(0, spawner.CurrentSpawnCount);
			// Trace: the earlier horizontal speed of 0.5 dropped nothing, while 1.5 drops all
			// three fruit. The fake fruit is then hidden and SpawnWhenHit disables itself, so
			// there is no second drop.
			rb.velocity = new Vector3(1.5f, 0f, 0f);
			GameFixture.Frames(3);
			Assert.Equal(3, spawner.CurrentSpawnCount);
			Assert.False(hit.m_FakeFruit.activeSelf || hit.enabled);
		}
		finally
		{
			rb.velocity = Vector3.zero;
			foreach (Bubble b in Object.FindObjectsOfType<Bubble>())
				if (b.transform.position.y > 140f)
					b.KillNow();
			Kill(world);
		}
	}

	[Fact]
	public void PlayerTriggersStartGeyserEffectsPaintAndEndText()
	{
		GameObject player = Obj("PsPlayer", 0.5f, tag: "Player"), bridge = Obj("PsBridge", 0.5f, tag: "Bridge"), world = Obj("PsGeyserWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		GameObject windGo = Obj("PsWind", parent: world, active: false), pfx = Obj("PsPfx", parent: windGo), at = Obj("PsAt", parent: windGo);
		windGo.AddComponent<BoxCollider>();
		WindVolume wind = windGo.AddComponent<WindVolume>();
		wind.m_Wind = Vector3.up;
		pfx.AddComponent<ParticleSystem>();
		TimedWind timed = windGo.AddComponent<TimedWind>();
		timed.m_PFX = pfx;
		timed.m_PrefabToInstantiate = Program.Prefab("PsGust");
		timed.m_InstaniatePosition = at;
		// Wind is on for 0.1 s and then off for 0.1 s in each cycle.
		timed.m_WindOnTime = timed.m_WindOffTime = 0.1f;
		windGo.SetActive(true);
		GameObject geyser = Obj("PsGeyser", 1f, parent: world);
		geyser.AddComponent<GoOGeyserActivator>().m_windObject = windGo;

		GameObject bubble = Obj("PsPfxBubble", 1f), explode = Obj("PsExplode"), pool = Obj("PsPool", 1f), walls = Obj("PsWalls"), edge = Obj("PsEdge", 1f);
		bubble.AddComponent<MeshRenderer>();
		bubble.AddComponent<Bubble>();
		bubble.AddComponent<PFXActivator>().m_Explode = explode;
		Material gum = new Material((Shader)null);
		pool.AddComponent<ColourPool>().m_BubbleGum = gum;
		walls.AddComponent<WallManager>();
		edge.AddComponent<BridgeDetection>().m_WallManagerObj = walls;
		GameObject end = Obj("PsEnd", 1f), text = Obj("PsText"), man = Obj("PsMan"), hide = Obj("PsHide");
		text.AddComponent<Text>();
		text.AddComponent<TutorialText>();
		Scaler scaler = man.AddComponent<Scaler>();
		scaler.enabled = false;
		scaler.m_BubbleCount = 42;
		EndTrigger endTrigger = end.AddComponent<EndTrigger>();
		endTrigger.textObject = text;
		endTrigger.AttractorMan = man;
		endTrigger.toDisable = hide;
		try
		{
			GameFixture.Frames(1);
			// The wind volume's wind is zero until the geyser is triggered, even though m_Wind was
			// set to up.
			Assert.Equal(Vector3.zero, wind.m_Wind);
			Assert.False(explode.activeSelf);
			Touch(geyser, player);
			Assert.Equal(Vector3.up, wind.m_Wind);
			Assert.True(timed.m_IsDoingStuff && timed.m_IsClose);
			// pfx and at are already children of the wind object, so two are subtracted to count
			// the spawned gusts.
			Assert.Equal(1, windGo.transform.childCount - 2); // one gust spawned
			Touch(geyser, player, false);
			Touch(geyser, player); // back in during the cycle: the next one follows
			GameFixture.Frames(12);
			Assert.True(timed.m_IsDoingStuff);
			Touch(geyser, player, false);
			// Once the player has left, the cycle winds down within 60 frames and the wind returns
			// to zero.
			Assert.True(GameFixture.Run(() => !timed.m_IsDoingStuff, 60));
			Assert.Equal(Vector3.zero, wind.m_Wind);

			float scale = bubble.transform.localScale.x;
			Touch(bubble, player);
			Assert.True(explode.activeSelf);
			Assert.False(bubble.GetComponent<MeshRenderer>().enabled || bubble.GetComponent<Bubble>().enabled);
			// Player contact bursts the bubble: the explode object shows, its renderer and Bubble
			// are disabled, and its scale grows by 0.1.
			Assert.Equal(scale + 0.1f, bubble.transform.localScale.x, 4);
			Touch(pool, player);
			Assert.Equal(Color.yellow, gum.GetColor("_Color"));
			Touch(edge, player);
			Touch(edge, bridge);
			// Only Bridge-tagged contact is counted; the player touching the edge adds no hit.
			Assert.Equal(1, walls.GetComponent<WallManager>().m_bridgeHits);

			Touch(end, player);
			// The end text takes the scaler's count of 42 and shows it against a total of 1250.
			Assert.Equal("COMPLETE! You juiced 42 / 1250 BUBBLES!", text.GetComponent<Text>().text);
			Assert.False(hide.activeSelf);
			Touch(end, player, false);
			// Leaving the end trigger clears the text and shows the hidden object again.
			Assert.Equal(string.Empty, text.GetComponent<Text>().text);
			Assert.True(hide.activeSelf);

			ParticlePlayTrigger play = pfx.AddComponent<ParticlePlayTrigger>();
			play.m_Particles = pfx.GetComponent<ParticleSystem>();
			// The particle component responds to the PlayParticles and StopParticles messages.
			pfx.SendMessage("PlayParticles");
			Assert.True(play.m_Particles.isPlaying);
			pfx.SendMessage("StopParticles");
			Assert.False(play.m_Particles.isPlaying);
		}
		finally
		{
			Kill(player, bridge, world, bubble, explode, pool, walls, edge, end, text, man, hide);
		}
	}

	[Fact]
	public void GlobalClaimerClaimsWhatIsInReachOnLevelLoaded()
	{
		// near sits at the claimer's position and far is 50 units along z, beyond the 10-unit
		// radius. Both have solid colliders.
		GameObject claimerGo = Obj("PsClaimer", active: false), near = Obj("PsNear", 1f), far = Obj("PsFar", 1f);
		near.GetComponent<Collider>().isTrigger = far.GetComponent<Collider>().isTrigger = false;
		near.transform.position = new Vector3(0f, -300f, 0f);
		far.transform.position = new Vector3(0f, -300f, 50f);
		claimerGo.transform.position = new Vector3(0f, -300f, 0f);
		GlobalAsyncClaimer claimer = claimerGo.AddComponent<GlobalAsyncClaimer>();
		// A mask of all bits lets the claimer consider every layer.
		claimer.m_LayerMask = ~0;
		claimer.m_MaximumRadius = 10f;
		ClaimableObject a = near.AddComponent<ClaimableObject>(), b = far.AddComponent<ClaimableObject>();
		try
		{
			claimerGo.SetActive(true);
			GameFixture.Frames(1);
			// Claiming happens only after LevelLoaded is signalled; one frame later just the
			// object in reach is claimed.
			GameFlow.SignalEvent("LevelLoaded");
			GameFixture.Frames(1);
			Assert.True(a.IsClaimed);
			Assert.False(b.IsClaimed);
		}
		finally
		{
			Kill(claimerGo, near, far);
		}
	}

	[Fact]
	public void PrototypeScriptsRelaunchSwitchShapesAndLeaveAfterBoot()
	{
		GameObject debug = Obj("PsDebug", active: false), shooter = Obj("PsShooter"), shot = Obj("PsShot", parent: shooter), switcher = Obj("PsSwitcher");
		// DebugObject removes its own object within two frames of activation; Unity's overloaded
		// == reports the destroyed object as null.
		debug.AddComponent<DebugObject>();
		Rigidbody rb = Body(shot);
		Shooter s = shooter.AddComponent<Shooter>();
		// The shooter sets the shot's velocity to (2, 0, 0) and puts it back at the origin every
		// 0.5 s, so the shot first moves away and then returns.
		s.m_ResetTime = 0.5f;
		s.m_Velocity = new Vector3(2f, 0f, 0f);
		GameObject[] shapes = { Obj("S0", parent: switcher), Obj("S1", parent: switcher) };
		SimpleObjectSwitcher sw = switcher.AddComponent<SimpleObjectSwitcher>();
		sw.m_Shapes = shapes;
		try
		{
			debug.SetActive(true);
			GameFixture.Frames(2);
			Assert.True(debug == null);
			Assert.True(shapes[0].activeSelf && !shapes[1].activeSelf);
			Assert.Equal(s.m_Velocity, rb.velocity);
			GameFixture.Frames(10);
			Assert.True(shot.transform.localPosition.x > 0.1f);
			Assert.True(GameFixture.Run(() => shot.transform.localPosition.x < 0.05f, 40)); // relaunched from the origin

			// Each Fire4 press and release shows the next shape and hides the current one,
			// wrapping round: the first pass shows S1, the second S0 again.
			for (int i = 0; i < 2; ++i)
			{
				Input.SetButton("Fire4", true);
				GameFixture.Frames(1);
				Input.SetButton("Fire4", false);
				GameFixture.Frames(1);
				Assert.True(shapes[(i + 1) % 2].activeSelf && !shapes[i % 2].activeSelf);
			}
		}
		finally
		{
			Kill(debug, shooter, switcher);
		}
	}
}
