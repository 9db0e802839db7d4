/*
 * Tests of level gameplay components, each run against the one booted game shared through the
 * fixture. A test builds its own objects, usually inactive until they are configured. It then
 * drives trigger contacts with Physics.Touch and Physics.Separate and advances time with Frames or
 * Run, which steps until a condition holds or a frame cap is reached. Each test removes its
 * objects in a finally block, so one test's objects are gone before the next begins. The local
 * Kill and Near hide the fixture helpers of the same names inside this class.
 */
using System.Collections.Generic;
using System.Linq;
using Discord;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests
{
	/// <summary>
	/// Unlike the fixture's Kill, this destroys each object exactly as given, so callers pass the
	/// gameObject rather than a component. Null entries, including objects Unity has already
	/// destroyed, are skipped.
	/// </summary>
	static void Kill(params Object[] objs)
	{
		foreach (Object o in objs)
			if (o != null)
				Object.DestroyImmediate(o);
	}

	/// <summary>
	/// The tolerance is 1e-3, tighter than the fixture's default of 0.01.
	/// </summary>
	static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-3f; }

	// The bubble world a level holds (wind, explosions, bubble lists), unless one is live already.
	static GameObject BubbleWorld()
	{
		// Boot comes first so that the BubbleManager check below sees the booted world.
		GameFixture.Boot();
		// If a bubble world is already live, null is returned so the caller never destroys it;
		// Kill then ignores that null.
		if (BubbleManager.Instance != null)
			return null;
		GameObject world = new GameObject("LevelBubbleWorld");
		world.AddComponent<ThreadManager>();
		world.AddComponent<BubbleManager>();
		Assert.NotNull(BubbleManager.Instance);
		return world;
	}

	// A player (outside the session manager) with a claimed view, and an avatar whose Player-tagged
	// eye is its body, with visuals under a LODGroup; all under the returned view object.
	static Avatar Player(int id, out GameObject view)
	{
		// Obj boots the game. Init runs only after the ID is set.
		PlayerSession session = Obj("LevelSession").AddComponent<PlayerSession>();
		session.m_PlayerID = id;
		session.Init();
		// The view starts inactive so its GameView, camera and initial controller are all in place
		// before it activates.
		view = Obj("LevelView", active: false);
		GameView gv = view.AddComponent<GameView>();
		Obj("Cam", parent: view).AddComponent<Camera>();
		gv.m_InitialCameraController = Obj("Ctl", parent: view).AddComponent<BasicFixedTrackingCamera>();
		view.SetActive(true);
		// The session is given the view and later the avatar, so both belong to it.
		session.AssignGameObject(view);
		// Parenting the session under the view lets Kill(view) remove the session, view and avatar
		// in one call.
		session.transform.SetParent(view.transform, false);
		Avatar avatar = Obj("LevelAvatar", parent: view).AddComponent<Avatar>();
		avatar.enabled = false;
		// The eye gets a solid sphere collider of radius 0.5 tagged Player, and it doubles as the
		// avatar's body below.
		avatar.m_Eye = Obj("Eye", 0.5f, false, "Player", avatar.gameObject);
		avatar.Body = avatar.m_Eye.AddComponent<Rigidbody>();
		// The visuals are the eye's first child, which tests read back with GetChild(0).
		Obj("Visuals", parent: avatar.m_Eye).AddComponent<LODGroup>();
		session.AssignGameObject(avatar.gameObject);
		return avatar;
	}

	static LevelExitHandler ExitHandler()
	{
		// The exit is a trigger sphere of radius 1, kept inactive until its input map, animator
		// and handler are set.
		GameObject go = Obj("LevelExit", 1f, active: false);
		go.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
		go.AddComponent<Animator>();
		LevelExitHandler exit = go.AddComponent<LevelExitHandler>();
		// A trigger time of 100 keeps the exit from finishing unless a test lowers it.
		exit.m_LevelBubbleCount = 40;
		exit.m_ExitTriggerTime = 100f;
		go.SetActive(true);
		return exit;
	}

	[Fact]
	public void LevelExitTakesTheEyeWhileThePlayerStaysAndGivesItBack()
	{
		GameObject world = BubbleWorld();
		Avatar avatar = Player(20, out GameObject view);
		LevelExitHandler exit = ExitHandler();
		// Placing the holder at (10, 0, 0) keeps it away from the eye.
		exit.m_EyeHolder = Obj("Holder").transform;
		exit.m_EyeHolder.position = new Vector3(10f, 0f, 0f);
		exit.m_EyeVisualsLerpToSpeed = 0.5f;
		exit.m_EyeVisualsLerpFromSpeed = 0f;
		// These are the eye's Visuals object, the one that moves between eye and holder.
		Transform visuals = avatar.m_Eye.transform.GetChild(0);
		try
		{
			// Within three frames of contact, the body turns kinematic, the visuals move under the
			// holder and the move filter is blocked.
			Physics.Touch(Col(exit.gameObject), Col(avatar.m_Eye));
			GameFixture.Frames(3);
			Assert.True(avatar.Body.isKinematic);
			Assert.Same(exit.m_EyeHolder, visuals.parent);
			Assert.False(InputSystem.Filter.IsActiveFilter("move"));

			// Leaving the exit reverses all three.
			Physics.Separate(Col(exit.gameObject), Col(avatar.m_Eye));
			GameFixture.Frames(3);
			Assert.Same(avatar.m_Eye.transform, visuals.parent);
			Assert.True(InputSystem.Filter.IsActiveFilter("move"));
			// Only the lerp back (speed 0 here) runs: the lerp towards the holder was stopped.
			Vector3 at = visuals.localPosition;
			GameFixture.Frames(10);
			Assert.Equal(at, visuals.localPosition);
		}
		finally
		{
			Kill(exit.gameObject, exit.m_EyeHolder.gameObject, view, world);
		}
	}

	[Fact]
	public void LevelExitOutsideTheLevelListStillReleasesThePauseBlock()
	{
		GameObject world = BubbleWorld();
		Avatar avatar = Player(21, out GameObject view);
		LevelExitHandler exit = ExitHandler();
		// With these times the exit finishes in well under a second.
		exit.m_ExitTriggerTime = 0.1f;
		exit.m_ExitTotalTime = 0.3f;
		// A weightless solid bubble sits at x = 20, so any approach to the exit has to come from
		// the handler's pull.
		GameObject bubble = Obj("ExitBubble", 0.5f, false);
		bubble.transform.position = new Vector3(20f, 0f, 0f);
		bubble.AddComponent<Rigidbody>().useGravity = false;
		bubble.AddComponent<Bubble>().m_Gravity = Vector3.zero;
		// The level is loaded additively and made active, and its name is not in LevelNames. One
		// frame must pass before SceneManager can find it by name.
		EngineLoop.RegisterScene("LevelExitScene", () => new GameObject("LevelExitRoot"));
		Scene previous = SceneManager.GetActiveScene();
		SceneManager.LoadScene("LevelExitScene", LoadSceneMode.Additive);
		GameFixture.Frames(1);
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("LevelExitScene"));
		try
		{
			// Pausing is allowed before contact, then blocked while the exit runs.
			Assert.True(PauseManager.CanPauseGame);
			Physics.Touch(Col(exit.gameObject), Col(avatar.m_Eye));
			Assert.True(GameFixture.Run(() => !PauseManager.CanPauseGame));
			Assert.True(avatar.State.Check(AvatarStateFlag.Exiting));
			// The bubbles are still drawn into the swirl while the exit runs, even from a stop.
			bubble.GetComponent<Rigidbody>().velocity = Vector3.zero;
			// The bubble's speed is zeroed first, so a shorter distance after ten frames shows a
			// fresh pull.
			float far = (bubble.transform.position - exit.transform.position).magnitude;
			GameFixture.Frames(10);
			Assert.True((bubble.transform.position - exit.transform.position).magnitude < far);
			// The block has to be released even outside the level list, and the wait allows up to
			// 1200 frames.
			Assert.True(GameFixture.Run(() => PauseManager.CanPauseGame, 1200));
		}
		finally
		{
			// The previous scene is restored before the unload. The final wait lets overlays clear
			// so the next test starts on an uncovered screen.
			SceneManager.SetActiveScene(previous);
			SceneManager.UnloadSceneAsync("LevelExitScene");
			Kill(exit.gameObject, bubble, view, world);
			GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
		}
	}

	[Fact]
	public void LevelExitKeepsOthersMoveBlockAndDistinctNeighbours()
	{
		GameObject world = BubbleWorld();
		LevelExitHandler exit = ExitHandler();
		// This records whether move was already blocked, so the finally block undoes only this
		// test's own block.
		bool blocked = !InputSystem.Filter.IsActiveFilter("move");
		try
		{
			// One frame lets the handler start and build its bubble states.
			GameFixture.Frames(1);
			// m_BubbleState is private, so it is read through reflection.
			var states = (List<LevelExitHandler.BubbleEffectState>)typeof(LevelExitHandler).GetField("m_BubbleState",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(exit);
			// The neighbour search runs on a worker: each bubble's filled slots stay distinct.
			bool distinct = true;
			System.Func<int> filled = () => states.Sum(st =>
			{
				// Each array is cloned so the count and the distinctness check see the same
				// snapshot while the worker may still be writing.
				int[] local = (int[])st.m_Local.Clone();
				int n = local.Count(i => i != -1);
				distinct &= local.Where(i => i != -1).Distinct().Count() == n;
				return n;
			});
			// Stepping continues until, on average, more than three slots per bubble are filled,
			// for example over 120 filled slots for 40 bubbles.
			Assert.True(GameFixture.Run(() => filled() > states.Count * 3));
			Assert.True(distinct);

			// A move block held elsewhere (the play start's) outlives a handler that never blocked.
			InputSystem.Filter.BlockFilter("move");
			// This handler never blocked move, so disabling it must leave the outside block in
			// place.
			exit.enabled = false;
			Assert.False(InputSystem.Filter.IsActiveFilter("move"));
		}
		finally
		{
			// Move is unblocked only if it was active when the test started.
			if (!blocked)
				InputSystem.Filter.UnblockFilter("move");
			Kill(exit.gameObject, world);
		}
	}

	[Fact]
	public void LevelEndCompletesOnlyForTheKeyAndGameOverShowsItsText()
	{
		LevelEnd end = Obj("LevelEnd", 1f).AddComponent<LevelEnd>();
		GameObject over = Obj("GameOver", 1f);
		UnityEngine.UI.Text text = over.AddComponent<UnityEngine.UI.Text>();
		over.AddComponent<GameOver>();
		GameObject key = Obj("Key", 1f, false, "Key"), player = Obj("P", 1f, false, "Player");
		int completes = 0;
		// Each LevelComplete event heard for the end object bumps the counter.
		GameFlow.ListenForEvent("LevelComplete", end, context => ++completes);
		try
		{
			// In the first pair of contacts, the end touches the Player and the game over touches
			// the Key. Neither reacts to these tags, so no completion and no text are expected.
			Physics.Touch(Col(end.gameObject), Col(player));
			Physics.Touch(Col(over), Col(key));
			GameFixture.Frames(2);
			Assert.Equal(0, completes);
			Assert.NotEqual("GAME OVER! Restarting...", text.text);
			// With the tags swapped, the end completes once and the game over shows its text.
			Physics.Touch(Col(end.gameObject), Col(key));
			Physics.Touch(Col(over), Col(player));
			GameFixture.Frames(2);
			Assert.Equal(1, completes);
			Assert.Equal("GAME OVER! Restarting...", text.text);
		}
		finally
		{
			// The listener is removed so later tests' LevelComplete events do not reach a
			// destroyed object.
			GameFlow.StopListening(end);
			Kill(end.gameObject, over, key, player);
		}
	}

	[Fact]
	public void GravityReachesAnOwnerAtTheOriginPlanetsPullFromTheirSurfaceAndRatiosDoNotLeak()
	{
		GameObject side = Obj("Side"), owner = Obj("Owner"), planet = Obj("Planet", active: false);
		side.transform.rotation = Quaternion.Euler(0f, 0f, 90f); // pulls along +x
		side.AddComponent<ConstantGravitySource>().m_Intensity = 4f;
		// The planet, with radius 10 and range 5, sits 1000 away, far beyond its reach of 15 from
		// the origin owner.
		planet.transform.position = new Vector3(0f, 0f, 1000f);
		PlanetaryGravitySource ps = planet.AddComponent<PlanetaryGravitySource>();
		ps.m_PlanetRadius = 10f;
		ps.m_Range = 5f;
		ps.m_Intensity = 8f;
		ps.m_Falloff = GravitySource.FalloffType.exponential;
		try
		{
			// The owner at the origin feels only the side source, 4 along +x.
			Gravity held = new Gravity(owner.transform);
			Assert.True(Near(held.Value, new Vector3(4f, 0f, 0f)));
			// An exclusive source that gives no ratio leaves the sum alone.
			side.AddComponent<GravitySource>().m_Exclusive = true;
			Assert.True(Near(GravitySource.Get(Vector3.zero), new Vector3(4f, 0f, 0f)));
			// One with ratio 1 replaces it.
			ConstantGravitySource over = side.AddComponent<ConstantGravitySource>();
			over.m_Exclusive = true;
			over.m_Intensity = 1f;
			Assert.True(Near(GravitySource.Get(Vector3.zero), new Vector3(1f, 0f, 0f)));

			side.SetActive(false);
			planet.SetActive(true);
			// An owner that stays put sees the sources change from the next frame on.
			GameFixture.Frames(1);
			// With the side off, the planet is the only source, and it cannot reach the origin.
			Assert.Equal(Vector3.zero, held.Value);
			// 2.5 above a radius-10 surface with range 5: (1 - 0.5)^2 of the intensity.
			Assert.True(Near(GravitySource.Get(new Vector3(0f, 12.5f, 1000f)), new Vector3(0f, -2f, 0f)));
			// A point 5 from the centre is inside the radius of 10, so it gets the full intensity
			// of 8.
			Assert.True(Near(GravitySource.Get(new Vector3(0f, 5f, 1000f)), new Vector3(0f, -8f, 0f)));
			// A point 16 from the centre is 6 above the surface, which is past the range of 5, so
			// there is no pull.
			Assert.Equal(Vector3.zero, GravitySource.Get(new Vector3(0f, 16f, 1000f)));
		}
		finally
		{
			Kill(side, owner, planet);
		}
	}

	[Fact]
	public void AutoGravityPullsItsBodyAndItsLodSleepsABodyAtRest()
	{
		GameObject side = Obj("Side"), a = Obj("Falling"), b = Obj("Resting");
		side.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		side.AddComponent<ConstantGravitySource>().m_Intensity = 5f;
		Rigidbody ra = a.AddComponent<Rigidbody>(), rb = b.AddComponent<Rigidbody>();
		// Built-in gravity is off, so any velocity comes only from AutoGravity and the +x source
		// of intensity 5.
		ra.useGravity = rb.useGravity = false;
		a.AddComponent<AutoGravity>();
		AutoGravity lod = b.AddComponent<AutoGravity>();
		lod.m_UseLOD = true;
		try
		{
			// The sampling runs on ThreadHandler's workers, in real time rather than frames.
			Assert.True(GameFixture.Run(() => { System.Threading.Thread.Sleep(1); return ra.velocity.x > 0.5f; }, 2000));
			// Setting m_UseLOD adds an AutoGravityLOD to the same object.
			Assert.NotNull(b.GetComponent<AutoGravityLOD>());
			// The LOD switches the AutoGravity off once the body rests, and its velocity is then
			// exactly zero.
			Assert.True(GameFixture.Run(() => { System.Threading.Thread.Sleep(1); return !lod.enabled; }, 2000));
			Assert.Equal(Vector3.zero, rb.velocity);
		}
		finally
		{
			Kill(side, a, b);
		}
	}

	[Fact]
	public void LightCounterCompletesWithArcsThatLiveTheirWholeEffect()
	{
		// The counter stays inactive until its door, wall and timings are set.
		GameObject root = Obj("Puzzle"), go = Obj("Counter", parent: root, active: false), wall = Obj("Wall");
		LightConnectionArc arc = Obj("Arc", parent: root).AddComponent<LightConnectionArc>();
		LightCounter counter = go.AddComponent<LightCounter>();
		counter.m_EffectTransitTime = 0.5f;
		counter.m_EffectHoldTime = 0.6f;
		counter.m_EffectExitTime = 0.5f;
		counter.m_ObjectToEnable = Obj("Door", parent: go, active: false);
		counter.m_ObjectsToDisable = new List<GameObject> { wall };
		LightActivator light = arc.m_Light = Obj("Bulb", parent: root).AddComponent<LightActivator>();
		light.enabled = false;
		// The state is reset so that reading "False" after one frame can only come from this
		// counter's Start.
		AkSoundEngine.SetState("LastPuzzle", "Unset");
		go.SetActive(true);
		try
		{
			GameFixture.Frames(1);
			Assert.Equal("False", AkSoundEngine.States["LastPuzzle"]); // Start went through
			counter.RegisterLight(light);
			Assert.True(counter.LightOn(light));
			// Lighting the only registered light completes the puzzle: the door shows within 30
			// frames and the wall hides.
			Assert.True(GameFixture.Run(() => counter.m_ObjectToEnable.activeSelf, 30));
			Assert.False(wall.activeSelf);
			// Two arcs per light for a small puzzle, living transit + hold + exit (1.6 s).
			Assert.Equal(2, go.GetComponentsInChildren<LightCounterSingleArc>().Length);
			// Arcs are still alive after 40 frames, and all are gone within 120 more.
			GameFixture.Frames(40);
			Assert.Equal(2, go.GetComponentsInChildren<LightCounterSingleArc>().Length);
			Assert.True(GameFixture.Run(() => go.GetComponentsInChildren<LightCounterSingleArc>().Length == 0, 120));
		}
		finally
		{
			Kill(root, wall);
		}
	}

	static GameObject Totem(float delay)
	{
		// The totem stays inactive, with its physical part switched off.
		GameObject t = Obj("Totem", active: false);
		t.AddComponent<CapsuleCollider>();
		Totem totem = t.AddComponent<Totem>();
		totem.m_rewardSpawnDelay = delay;
		totem.m_CollectibleObject = Obj("Collectible", parent: t);
		totem.m_RigidbodyObject = Obj("Physical", parent: t, active: false);
		return t;
	}

	[Fact]
	public void TotemCollectorTakesTheCarriedTotemsAndRunsThePrize()
	{
		// The carrier's TotemManager is disabled, so only the collector changes its totems.
		GameObject player = Obj("TotemPlayer", 1f, false, "Player"), go = Obj("Collector", active: false);
		TotemManager manager = player.AddComponent<TotemManager>();
		manager.enabled = false;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		TotemCollector collector = go.AddComponent<TotemCollector>();
		collector.m_CollectPoint = Obj("Point", parent: go);
		collector.m_PrizeSpawner = Obj("Prize", parent: go);
		BubbleSpawner spawner = collector.m_PrizeSpawner.AddComponent<BubbleSpawner>();
		spawner.enabled = false;
		// The two carried totems have spawn delays of 0.2 and 0.3.
		manager.CurrentTotem = Totem(0.2f);
		manager.Totem2 = Totem(0.3f);
		go.SetActive(true);
		try
		{
			GameFixture.Frames(1);
			collector.m_TotemManager = manager; // Start takes the first Player-tagged object
			Physics.Touch(box, Col(player));
			GameFixture.Frames(2);
			Assert.True(collector.m_PrizeSpawner.activeSelf);
			Assert.Equal(2, collector.m_CollectPoint.transform.childCount);
			// The prize delay is the sum of the carried delays: 0.2 + 0.3 = 0.5.
			Assert.Equal(0.5f, spawner.m_SpawnDelay, 4);
			// The prize runs for the two reward times (5 s each).
			GameFixture.Frames(590);
			Assert.True(collector.m_PrizeSpawner.activeSelf);
			// The prize switches off within 30 frames after that.
			Assert.True(GameFixture.Run(() => !collector.m_PrizeSpawner.activeSelf, 30));
		}
		finally
		{
			Kill(go, player);
		}
	}

	[Fact]
	public void CoinMinionRespawnerRaisesItsMinionAndHidesItOnRequest()
	{
		GameObject minion = Program.Prefab("LevelTestMinion");
		GameObject go = Obj("Respawner", active: false);
		CoinMinionRespawner respawner = go.AddComponent<CoinMinionRespawner>();
		respawner.m_Prefab = minion;
		go.SetActive(true);
		try
		{
			Assert.False(respawner.RequestRespawn()); // one spawn at a time, its random wait included
			// Switched off while rising, it rises again once back on.
			Assert.True(GameFixture.Run(() => go.transform.childCount > 0, 120));
			// Turning the respawner off and on while the minion rises must not stop the spawn.
			go.SetActive(false);
			go.SetActive(true);
			Assert.True(GameFixture.Run(() => respawner.CurrentState == CoinMinionRespawner.RespawnState.Active, 120));
			Assert.Equal(1, go.transform.childCount);
			Transform spawned = go.transform.GetChild(0);
			// The single spawned minion sits at the respawner's origin.
			Assert.Equal(Vector3.zero, spawned.localPosition);
			respawner.RequestHide();
			// Once hidden, the respawner accepts a respawn again. The child is gone one frame
			// later.
			Assert.True(GameFixture.Run(() => respawner.CanRespawn(), 60));
			GameFixture.Frames(1);
			Assert.Equal(0, go.transform.childCount);
		}
		finally
		{
			Kill(go);
		}
	}

	static WindVolume Volume(GameObject parent, string name)
	{
		// Each volume is a trigger box carrying a WindVolume.
		GameObject v = Obj(name, parent: parent);
		v.AddComponent<BoxCollider>().isTrigger = true;
		return v.AddComponent<WindVolume>();
	}

	[Fact]
	public void WindPitSucksABodyAndSpitsItUpItsAxis()
	{
		// The pit is a trigger sphere of radius 3. The rock is a solid sphere of radius 0.5 placed
		// 1 along +x.
		GameObject world = BubbleWorld(), go = Obj("WindPit", 3f, active: false), rock = Obj("Rock", 0.5f, false);
		WindPit pit = go.AddComponent<WindPit>();
		pit.m_SuckDuration = pit.m_BlowDuration = 0.2f;
		pit.m_SuckVolume = Volume(go, "Suck");
		pit.m_BlowVolume = Volume(go, "Blow");
		pit.m_BodyAttractor = Obj("Attractor", parent: go).AddComponent<BodyAttractor>();
		go.SetActive(true);
		rock.transform.position = new Vector3(1f, 0f, 0f);
		Rigidbody body = rock.AddComponent<Rigidbody>();
		body.useGravity = false;
		try
		{
			Physics.Touch(Col(go), Col(rock));
			// The pit must take the touching body within five frames.
			Assert.True(GameFixture.Run(() => pit.m_SuckedBody == body, 5));
			Physics.Separate(Col(go), Col(rock));
			GameFixture.Frames(20);
			// The attractor is at the pit's origin and the rock is on +x, so the pull gives a
			// negative x velocity.
			Assert.True(body.velocity.x < 0f); // drawn towards the attractor
			pit.Spit();
			// Spit pushes the body up by at least the impulse strength, within 0.01.
			Assert.True(body.velocity.y >= pit.m_ImpulseStrength - 0.01f);
			// After spitting, the pit drops the body and goes back to sucking, with the blow
			// volume off.
			Assert.True(GameFixture.Run(() => pit.m_SuckVolume.gameObject.activeSelf && pit.m_SuckedBody == null, 60));
			Assert.False(pit.m_BlowVolume.gameObject.activeSelf);
			// Turned off during a jump-cancel's pause, it pulls again once back on.
			pit.SendMessage("OnPlayerJump");
			go.SetActive(false);
			go.SetActive(true);
			Assert.True(pit.m_BodyAttractor.isActiveAndEnabled);
		}
		finally
		{
			Kill(go, rock, world);
		}
	}

	[Fact]
	public void StickyBombSticksToWhatItCollectedOnceItsDelayIsOver()
	{
		// The bomb is a trigger of radius 2 under a disabled bubble, so only the bomb changes the
		// bubble's attraction.
		GameObject bubble = Obj("BombBubble"), go = Obj("Bomb", 2f, parent: bubble, active: false);
		GameObject target = Obj("Target", 1f, false, "Gobbler"), other = Obj("Other", 1f, false);
		Bubble b = bubble.AddComponent<Bubble>();
		b.enabled = false;
		OnTriggerCollector collector = go.AddComponent<OnTriggerCollector>();
		collector.m_TagsToCollect.Add("Gobbler");
		StickyBomb bomb = go.AddComponent<StickyBomb>();
		bomb.m_AttractDelay = 0.2f;
		bomb.m_Attraction = 42f;
		go.SetActive(true);
		try
		{
			Physics.Touch(Col(go), Col(target));
			Physics.Touch(Col(go), Col(other));
			// Only the Gobbler-tagged target is collected. The untagged other is ignored.
			GameFixture.Frames(2);
			Assert.Equal(1, collector.Collection.Count);
			// The attraction stays unchanged until the 0.2 delay has run.
			Assert.NotEqual(42f, b.m_Attraction);
			Assert.True(GameFixture.Run(() => b.m_Attraction == 42f, 30));

			// Leaving the trigger removes the target from the collection.
			Physics.Separate(Col(go), Col(target));
			GameFixture.Frames(2);
			Assert.Equal(0, collector.Collection.Count);
		}
		finally
		{
			Kill(bubble, target, other);
		}
	}

	[Fact]
	public void DetonatorExplodesItsBomb()
	{
		GameObject world = BubbleWorld(), bomb = Obj("TimedBomb"), det = Obj("Detonator", 1f, parent: bomb);
		GameObject gobbler = Obj("Gobbler", 1f, false, "Gobbler");
		// A timer of 100 leaves the detonator as the only way for the bomb to go off in two
		// frames.
		bomb.AddComponent<ExplodeOnTimer>().m_Delay = 100f;
		det.AddComponent<BombDetonator>();
		try
		{
			Physics.Touch(Col(det), Col(gobbler));
			GameFixture.Frames(2);
			// Unity's equality reports the destroyed bomb as null, and Kill skips it.
			Assert.True(bomb == null);
		}
		finally
		{
			Kill(bomb, gobbler, world);
		}
	}

	[Fact]
	public void SpinnersTurnOnceActivatedAtARandomisedSpeed()
	{
		GameObject go = Obj("Spinner"), act = Obj("Activator", active: false);
		Spinner spinner = go.AddComponent<Spinner>();
		spinner.enabled = false;
		SpinnerBehavior behaviour = go.AddComponent<SpinnerBehavior>();
		behaviour.m_MinSpeed = 60f;
		behaviour.m_MaxSpeed = 120f;
		// The null entry in the list has to be tolerated by the activator.
		act.AddComponent<SpinnerActivator>().m_SpinnersToEnable = new List<GameObject> { go, null };
		try
		{
			GameFixture.Frames(1);
			// One frame is enough for the behaviour to pick a speed between the minimum and
			// maximum.
			Assert.InRange(spinner.m_SpinVelocity, 60f, 120f);
			act.SetActive(true);
			GameFixture.Frames(30);
			// After activation, the spinner has turned noticeably away from +z.
			Assert.True(Vector3.Dot(go.transform.forward, Vector3.forward) < 0.9f);
		}
		finally
		{
			Kill(go, act);
		}
	}

	[Fact]
	public void LookAtCollectionTurnsToTheNearestCollectedObjectAndBack()
	{
		// The looker is a trigger of radius 10. The near object sits 3 along +x, and the far one 8
		// along -z.
		GameObject go = Obj("Looker", 10f, active: false), near = Obj("Near", 1f, false), far = Obj("Far", 1f, false);
		go.AddComponent<OnTriggerCollector>();
		go.AddComponent<BubbleLookAt>().m_TurnRate = 1000f;
		go.AddComponent<LookAtCollection>();
		go.SetActive(true);
		near.transform.position = new Vector3(3f, 0f, 0f);
		far.transform.position = new Vector3(0f, 0f, -8f);
		try
		{
			GameFixture.Frames(2);
			// The far object is touched first, so facing +x depends on distance rather than
			// contact order.
			Physics.Touch(Col(go), Col(far));
			Physics.Touch(Col(go), Col(near));
			GameFixture.Frames(20);
			Assert.True(Vector3.Dot(go.transform.forward, new Vector3(1f, 0f, 0f)) > 0.999f);
			Physics.Separate(Col(go), Col(near));
			Physics.Separate(Col(go), Col(far));
			GameFixture.Frames(20);
			// With nothing collected, it turns back to its starting forward of +z.
			Assert.True(Vector3.Dot(go.transform.forward, Vector3.forward) > 0.999f);
		}
		finally
		{
			Kill(go, near, far);
		}
	}

	[Fact]
	public void ObjectActivatorShowsItsObjectAndWindWhileThePlayerIsIn()
	{
		GameObject world = BubbleWorld(), go = Obj("Activator", 1f, active: false), player = Obj("ActPlayer", 1f, false, "Player");
		ObjectActivator activator = go.AddComponent<ObjectActivator>();
		activator.ObjectToActivate = Obj("Shown", parent: go);
		WindVolume wind = Volume(go, "Wind");
		// The wind of (0, 2, 0) must be zeroed when the player leaves and restored on re-entry.
		wind.m_Wind = new Vector3(0f, 2f, 0f);
		activator.m_WindObject = wind.gameObject;
		go.SetActive(true);
		try
		{
			Physics.Touch(Col(go), Col(player));
			GameFixture.Frames(2);
			Assert.True(activator.ObjectToActivate.activeSelf);
			Physics.Separate(Col(go), Col(player));
			GameFixture.Frames(2);
			Assert.False(activator.ObjectToActivate.activeSelf);
			Assert.Equal(Vector3.zero, wind.m_Wind);
			Physics.Touch(Col(go), Col(player));
			GameFixture.Frames(2);
			Assert.Equal(new Vector3(0f, 2f, 0f), wind.m_Wind);
		}
		finally
		{
			Kill(go, player, world);
		}
	}

	[Fact]
	public void ObjectHolderDrawsItsItemsInAndLetsThemGo()
	{
		// The holder is a trigger of radius 2. The item is a solid sphere 1 away, with no gravity
		// and a drag of 0.05.
		GameObject go = Obj("ObjectHolder", 2f), item = Obj("Item", 0.5f, false);
		ObjectHolder holder = go.AddComponent<ObjectHolder>();
		// A mask of ~0 lets every layer through.
		holder.m_layermask = ~0;
		item.transform.position = new Vector3(1f, 0f, 0f);
		Rigidbody itemBody = item.AddComponent<Rigidbody>();
		itemBody.useGravity = false;
		itemBody.drag = 0.05f;
		item.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up } };
		item.AddComponent<ObjectHolderItem>();
		try
		{
			Physics.Touch(Col(go), Col(item));
			GameFixture.Frames(10);
			// A held item takes the lift drag and rises.
			Assert.Equal(holder.m_liftDrag, itemBody.drag);
			Assert.True(itemBody.velocity.y > 0f);
			Physics.Separate(Col(go), Col(item));
			GameFixture.Frames(2);
			Assert.Empty(holder.Items);
			// Releasing the item empties the holder's list and restores the item's own drag of
			// 0.05.
			Assert.Equal(0.05f, itemBody.drag);
		}
		finally
		{
			Kill(go, item);
		}
	}
}
