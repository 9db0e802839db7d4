using System.Collections.Generic;
using Discord;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Level exit, level end, gravity, light counters, totems, minions, wind pits, bombs, spinners,
/// look-ats, collectors and holders.
/// </summary>
public class LevelTests
{
	static T Trigger<T>(GameObject go, float radius = 1f) where T : Collider
	{
		T col = go.AddComponent<T>();
		col.isTrigger = true;
		if (col is SphereCollider sphere)
			sphere.radius = radius;
		return col;
	}

	static void Kill(params Object[] objs)
	{
		foreach (Object o in objs)
			if (o != null)
				Object.DestroyImmediate(o);
	}

	// The bubble world (wind, explosions, bubble lists) a level holds, unless one is live already.
	static GameObject BubbleWorld()
	{
		GameFixture.Boot();
		if (BubbleManager.Instance != null)
			return null;
		GameObject world = new GameObject("LevelBubbleWorld");
		world.AddComponent<ThreadManager>();
		world.AddComponent<BubbleManager>();
		Assert.NotNull(BubbleManager.Instance);
		return world;
	}

	// A player (outside the session manager) with a claimed view and an avatar whose eye is the
	// Player-tagged body, its visuals under a LODGroup.
	static Avatar Player(int id, out Collider eye, out GameObject view)
	{
		PlayerSession session = new GameObject("LevelSession").AddComponent<PlayerSession>();
		session.m_PlayerID = id;
		session.Init();
		view = new GameObject("LevelView");
		view.SetActive(false);
		GameView gv = view.AddComponent<GameView>();
		new GameObject("Cam").AddComponent<Camera>().transform.SetParent(view.transform, false);
		GameObject ctl = new GameObject("Ctl");
		ctl.transform.SetParent(view.transform, false);
		gv.m_InitialCameraController = ctl.AddComponent<BasicFixedTrackingCamera>();
		view.SetActive(true);
		session.AssignGameObject(view);
		session.transform.SetParent(view.transform, false);
		GameObject root = new GameObject("LevelAvatar");
		root.transform.SetParent(view.transform, false);
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.enabled = false;
		avatar.m_Eye = new GameObject("Eye") { tag = "Player" };
		avatar.m_Eye.transform.SetParent(root.transform, false);
		eye = avatar.m_Eye.AddComponent<SphereCollider>();
		avatar.Body = avatar.m_Eye.AddComponent<Rigidbody>();
		GameObject visuals = new GameObject("Visuals");
		visuals.AddComponent<LODGroup>();
		visuals.transform.SetParent(avatar.m_Eye.transform, false);
		session.AssignGameObject(root);
		return avatar;
	}

	static LevelExitHandler ExitHandler(out Collider trigger)
	{
		GameObject go = new GameObject("LevelExit");
		go.SetActive(false);
		go.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
		go.AddComponent<Animator>();
		trigger = Trigger<SphereCollider>(go);
		LevelExitHandler exit = go.AddComponent<LevelExitHandler>();
		exit.m_LevelBubbleCount = 40;
		exit.m_ExitTriggerTime = 100f;
		go.SetActive(true);
		return exit;
	}

	[Fact]
	public void LevelExitTakesTheEyeWhileThePlayerStaysAndGivesItBack()
	{
		GameObject world = BubbleWorld();
		Avatar avatar = Player(20, out Collider eye, out GameObject view);
		LevelExitHandler exit = ExitHandler(out Collider trigger);
		exit.m_EyeHolder = new GameObject("Holder").transform;
		exit.m_EyeHolder.position = new Vector3(10f, 0f, 0f);
		exit.m_EyeVisualsLerpToSpeed = 0.5f;
		exit.m_EyeVisualsLerpFromSpeed = 0f;
		Transform visuals = avatar.m_Eye.transform.GetChild(0);
		try
		{
			Physics.Touch(trigger, eye);
			GameFixture.Frames(3);
			Assert.True(avatar.Body.isKinematic);
			Assert.Same(exit.m_EyeHolder, visuals.parent);
			Assert.False(InputSystem.Filter.IsActiveFilter("move"));
			Assert.True(avatar.State.Check(AvatarStateFlag.StartExit));

			Physics.Separate(trigger, eye);
			GameFixture.Frames(3);
			Assert.False(avatar.Body.isKinematic);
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
		Avatar avatar = Player(21, out Collider eye, out GameObject view);
		LevelExitHandler exit = ExitHandler(out Collider trigger);
		exit.m_ExitTriggerTime = 0.1f;
		exit.m_ExitTotalTime = 0.3f;
		EngineLoop.RegisterScene("LevelExitScene", () => new GameObject("LevelExitRoot"));
		Scene previous = SceneManager.GetActiveScene();
		SceneManager.LoadScene("LevelExitScene", LoadSceneMode.Additive);
		GameFixture.Frames(1);
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("LevelExitScene"));
		try
		{
			Assert.True(PauseManager.CanPauseGame);
			Physics.Touch(trigger, eye);
			Assert.True(GameFixture.Run(() => !PauseManager.CanPauseGame));
			Assert.True(avatar.State.Check(AvatarStateFlag.Exiting));
			Assert.True(GameFixture.Run(() => PauseManager.CanPauseGame, 1200));
		}
		finally
		{
			SceneManager.SetActiveScene(previous);
			SceneManager.UnloadSceneAsync("LevelExitScene");
			Kill(exit.gameObject, view, world);
			GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
		}
	}

	[Fact]
	public void LevelExitKeepsOthersMoveBlockAndDistinctNeighbours()
	{
		GameObject world = BubbleWorld();
		LevelExitHandler exit = ExitHandler(out Collider trigger);
		bool blocked = !InputSystem.Filter.IsActiveFilter("move");
		try
		{
			GameFixture.Frames(1);
			var states = (List<LevelExitHandler.BubbleEffectState>)typeof(LevelExitHandler)
				.GetField("m_BubbleState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(exit);
			// The neighbour search runs on a worker: each bubble's filled slots must stay distinct.
			bool distinct = true;
			System.Func<int> filled = () =>
			{
				int count = 0;
				foreach (var state in states)
				{
					var seen = new HashSet<int>();
					foreach (int n in state.m_Local.Clone() as int[])
						distinct &= n == -1 || seen.Add(n);
					count += seen.Count;
				}
				return count;
			};
			Assert.True(GameFixture.Run(() => filled() > states.Count * 3));
			Assert.True(distinct);

			// A move block held elsewhere (the play start's) outlives a handler that never blocked.
			InputSystem.Filter.BlockFilter("move");
			exit.enabled = false;
			Assert.False(InputSystem.Filter.IsActiveFilter("move"));
		}
		finally
		{
			if (!blocked)
				InputSystem.Filter.UnblockFilter("move");
			Kill(exit.gameObject, world);
		}
	}

	[Fact]
	public void LevelEndCompletesOnlyForTheKeyAndGameOverShowsItsText()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("LevelEnd");
		Collider end = Trigger<SphereCollider>(go);
		LevelEnd levelEnd = go.AddComponent<LevelEnd>();
		GameObject over = new GameObject("GameOver");
		Collider overCol = Trigger<SphereCollider>(over);
		UnityEngine.UI.Text text = over.AddComponent<UnityEngine.UI.Text>();
		over.AddComponent<GameOver>();
		GameObject key = new GameObject("Key") { tag = "Key" };
		Collider keyCol = key.AddComponent<SphereCollider>();
		GameObject player = new GameObject("P") { tag = "Player" };
		Collider playerCol = player.AddComponent<SphereCollider>();
		int completes = 0;
		GameFlow.ListenForEvent("LevelComplete", levelEnd, context => ++completes);
		try
		{
			Physics.Touch(end, playerCol);
			Physics.Touch(overCol, keyCol);
			GameFixture.Frames(2);
			Assert.Equal(0, completes);
			Assert.NotEqual("GAME OVER! Restarting...", text.text);
			Physics.Touch(end, keyCol);
			Physics.Touch(overCol, playerCol);
			GameFixture.Frames(2);
			Assert.Equal(1, completes);
			Assert.Equal("GAME OVER! Restarting...", text.text);
		}
		finally
		{
			GameFlow.StopListening(levelEnd);
			Kill(go, over, key, player);
		}
	}

	[Fact]
	public void GravityReachesAnOwnerAtTheOriginAndPlanetsPullFromTheirSurface()
	{
		GameFixture.Boot();
		GameObject side = new GameObject("Side");
		side.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		ConstantGravitySource constant = side.AddComponent<ConstantGravitySource>();
		constant.m_Intensity = 4f;
		GameObject owner = new GameObject("Owner");
		GameObject planet = new GameObject("Planet");
		planet.SetActive(false);
		planet.transform.position = new Vector3(0f, 0f, 1000f);
		PlanetaryGravitySource ps = planet.AddComponent<PlanetaryGravitySource>();
		ps.m_PlanetRadius = 10f;
		ps.m_Range = 5f;
		ps.m_Intensity = 8f;
		ps.m_Falloff = GravitySource.FalloffType.exponential;
		try
		{
			Gravity gravity = new Gravity(owner.transform);
			Assert.True((gravity.Value - new Vector3(4f, 0f, 0f)).magnitude < 1e-4f);

			side.SetActive(false);
			planet.SetActive(true);
			// 2.5 above a radius-10 surface with range 5: (1 - 0.5)^2 of the intensity.
			Vector3 g = GravitySource.Get(new Vector3(0f, 12.5f, 1000f));
			Assert.True((g - new Vector3(0f, -2f, 0f)).magnitude < 1e-4f);
			Assert.True((GravitySource.Get(new Vector3(0f, 5f, 1000f)) - new Vector3(0f, -8f, 0f)).magnitude < 1e-4f);
			Assert.Equal(Vector3.zero, GravitySource.Get(new Vector3(0f, 16f, 1000f)));
		}
		finally
		{
			Kill(side, owner, planet);
		}
	}

	[Fact]
	public void AnExclusiveSourceWithoutRatioLeavesTheSumAlone()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Sources");
		go.AddComponent<ConstantGravitySource>().m_Intensity = 3f;
		go.AddComponent<GravitySource>().m_Exclusive = true;
		try
		{
			Assert.True((GravitySource.Get(Vector3.zero) - new Vector3(0f, -3f, 0f)).magnitude < 1e-4f);
		}
		finally
		{
			Kill(go);
		}
	}

	[Fact]
	public void AutoGravityPullsItsBodyAndItsLodSleepsABodyAtRest()
	{
		GameFixture.Boot();
		GameObject side = new GameObject("Side");
		side.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		side.AddComponent<ConstantGravitySource>().m_Intensity = 5f;
		GameObject a = new GameObject("Falling");
		Rigidbody ra = a.AddComponent<Rigidbody>();
		ra.useGravity = false;
		a.AddComponent<AutoGravity>();
		GameObject b = new GameObject("Resting");
		Rigidbody rb = b.AddComponent<Rigidbody>();
		rb.useGravity = false;
		AutoGravity lod = b.AddComponent<AutoGravity>();
		lod.m_UseLOD = true;
		try
		{
			Assert.True(GameFixture.Run(() => ra.velocity.x > 0.5f, 120));
			Assert.NotNull(b.GetComponent<AutoGravityLOD>());
			Assert.True(GameFixture.Run(() => !lod.enabled, 240));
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
		GameFixture.Boot();
		GameObject root = new GameObject("Puzzle");
		LightConnectionArc arc = new GameObject("Arc").AddComponent<LightConnectionArc>();
		arc.transform.SetParent(root.transform, false);
		GameObject go = new GameObject("Counter");
		go.SetActive(false);
		go.transform.SetParent(root.transform, false);
		LightCounter counter = go.AddComponent<LightCounter>();
		counter.m_EffectTransitTime = 0.5f;
		counter.m_EffectHoldTime = 0.6f;
		counter.m_EffectExitTime = 0.5f;
		counter.m_ObjectToEnable = new GameObject("Door");
		counter.m_ObjectToEnable.SetActive(false);
		counter.m_ObjectToEnable.transform.SetParent(go.transform, false);
		counter.m_ObjectsToDisable = new List<GameObject> { new GameObject("Wall") };
		GameObject bulb = new GameObject("Bulb");
		bulb.transform.SetParent(root.transform, false);
		LightActivator light = bulb.AddComponent<LightActivator>();
		light.enabled = false;
		arc.m_Light = light;
		AkSoundEngine.SetState("LastPuzzle", "Unset");
		go.SetActive(true);
		try
		{
			GameFixture.Frames(1);
			Assert.Equal("False", AkSoundEngine.States["LastPuzzle"]);
			counter.RegisterLight(light);
			Assert.False(counter.IsComplete);
			Assert.True(counter.LightOn(light));
			Assert.True(counter.IsActivating);
			Assert.True(GameFixture.Run(() => counter.m_ObjectToEnable.activeSelf, 30));
			Assert.False(counter.m_ObjectsToDisable[0].activeSelf);
			Assert.True(counter.IsComplete);
			// Two arcs per light for a small puzzle, living transit + hold + exit (1.6 s).
			Assert.Equal(2, go.GetComponentsInChildren<LightCounterSingleArc>().Length);
			GameFixture.Frames(40);
			Assert.Equal(2, go.GetComponentsInChildren<LightCounterSingleArc>().Length);
			Assert.True(GameFixture.Run(() => go.GetComponentsInChildren<LightCounterSingleArc>().Length == 0, 120));
		}
		finally
		{
			Kill(root, counter.m_ObjectsToDisable[0]);
		}
	}

	static GameObject Totem(Transform collect, float delay)
	{
		GameObject t = new GameObject("Totem");
		t.SetActive(false);
		t.AddComponent<CapsuleCollider>();
		Totem totem = t.AddComponent<Totem>();
		totem.m_rewardSpawnDelay = delay;
		totem.m_CollectibleObject = new GameObject("Collectible");
		totem.m_RigidbodyObject = new GameObject("Physical");
		totem.m_RigidbodyObject.SetActive(false);
		totem.m_CollectibleObject.transform.SetParent(t.transform, false);
		totem.m_RigidbodyObject.transform.SetParent(t.transform, false);
		return t;
	}

	[Fact]
	public void TotemCollectorTakesTheCarriedTotemsAndRunsThePrize()
	{
		GameFixture.Boot();
		GameObject player = new GameObject("TotemPlayer") { tag = "Player" };
		Collider playerCol = player.AddComponent<SphereCollider>();
		TotemManager manager = player.AddComponent<TotemManager>();
		manager.enabled = false;
		GameObject go = new GameObject("Collector");
		go.SetActive(false);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		TotemCollector collector = go.AddComponent<TotemCollector>();
		collector.m_CollectPoint = new GameObject("Point");
		collector.m_CollectPoint.transform.position = new Vector3(3f, 0f, 0f);
		collector.m_PrizeSpawner = new GameObject("Prize");
		BubbleSpawner spawner = collector.m_PrizeSpawner.AddComponent<BubbleSpawner>();
		spawner.enabled = false;
		manager.CurrentTotem = Totem(null, 0.2f);
		manager.Totem2 = Totem(null, 0.3f);
		go.SetActive(true);
		try
		{
			GameFixture.Frames(1);
			collector.m_TotemManager = manager;
			Physics.Touch(box, playerCol);
			GameFixture.Frames(2);
			Assert.True(collector.m_PrizeSpawner.activeSelf);
			Assert.False(box.enabled);
			Assert.Null(manager.CurrentTotem);
			Assert.Equal(2, collector.m_CollectPoint.transform.childCount);
			Assert.Equal(0.5f, spawner.m_SpawnDelay, 4);
			// Prize runs for the two reward times (5 s each).
			GameFixture.Frames(590);
			Assert.True(collector.m_PrizeSpawner.activeSelf);
			Assert.True(GameFixture.Run(() => !collector.m_PrizeSpawner.activeSelf, 30));
		}
		finally
		{
			Kill(go, player, collector.m_CollectPoint, collector.m_PrizeSpawner);
		}
	}

	[Fact]
	public void CoinMinionRespawnerRaisesItsMinionAndHidesItOnRequest()
	{
		GameFixture.Boot();
		GameObject minion = Program.Prefab("LevelTestMinion");
		if (minion.GetComponent<BoxCollider>() == null)
			minion.AddComponent<BoxCollider>();
		GameObject go = new GameObject("Respawner");
		go.SetActive(false);
		CoinMinionRespawner respawner = go.AddComponent<CoinMinionRespawner>();
		respawner.m_Prefab = minion;
		go.SetActive(true);
		try
		{
			Assert.True(GameFixture.Run(() => respawner.CurrentState == CoinMinionRespawner.RespawnState.Active, 120));
			Transform spawned = go.transform.GetChild(0);
			Assert.Equal(Vector3.zero, spawned.localPosition);
			Assert.True(spawned.GetComponent<BoxCollider>().enabled);
			Assert.False(respawner.RequestRespawn());
			respawner.RequestHide();
			Assert.True(GameFixture.Run(() => respawner.CanRespawn(), 60));
			GameFixture.Frames(1);
			Assert.Equal(0, go.transform.childCount);
		}
		finally
		{
			Kill(go);
		}
	}

	[Fact]
	public void WindPitSucksABodyAndSpitsItUpItsAxis()
	{
		GameObject world = BubbleWorld();
		GameObject go = new GameObject("WindPit");
		go.SetActive(false);
		Collider pitCol = Trigger<SphereCollider>(go, 3f);
		WindPit pit = go.AddComponent<WindPit>();
		pit.m_SuckDuration = 0.2f;
		pit.m_BlowDuration = 0.2f;
		pit.m_SuckVolume = Volume(go, "Suck");
		pit.m_BlowVolume = Volume(go, "Blow");
		pit.m_BodyAttractor = new GameObject("Attractor").AddComponent<BodyAttractor>();
		pit.m_BodyAttractor.transform.SetParent(go.transform, false);
		go.SetActive(true);
		GameObject rock = new GameObject("Rock");
		rock.transform.position = new Vector3(1f, 0f, 0f);
		Collider rockCol = rock.AddComponent<SphereCollider>();
		Rigidbody body = rock.AddComponent<Rigidbody>();
		body.useGravity = false;
		try
		{
			Physics.Touch(pitCol, rockCol);
			Assert.True(GameFixture.Run(() => pit.m_SuckedBody == body, 5));
			Physics.Separate(pitCol, rockCol);
			Assert.False(pit.m_SuckVolume.gameObject.activeSelf);
			GameFixture.Frames(20);
			Assert.True(body.velocity.x < 0f); // drawn towards the attractor
			pit.Spit();
			Assert.True(body.velocity.y >= pit.m_ImpulseStrength - 0.01f);
			Assert.True(pit.m_BlowVolume.gameObject.activeSelf);
			Assert.True(GameFixture.Run(() => pit.m_SuckVolume.gameObject.activeSelf && pit.m_SuckedBody == null, 60));
			Assert.False(pit.m_BlowVolume.gameObject.activeSelf);
		}
		finally
		{
			Kill(go, rock, world);
		}
	}

	static WindVolume Volume(GameObject parent, string name)
	{
		GameObject v = new GameObject(name);
		v.transform.SetParent(parent.transform, false);
		v.AddComponent<BoxCollider>().isTrigger = true;
		return v.AddComponent<WindVolume>();
	}

	[Fact]
	public void StickyBombSticksToWhatItCollectedOnceItsDelayIsOver()
	{
		GameFixture.Boot();
		GameObject bubble = new GameObject("BombBubble");
		Bubble b = bubble.AddComponent<Bubble>();
		b.enabled = false;
		GameObject go = new GameObject("Bomb");
		go.SetActive(false);
		go.transform.SetParent(bubble.transform, false);
		Collider bombCol = Trigger<SphereCollider>(go, 2f);
		OnTriggerCollector collector = go.AddComponent<OnTriggerCollector>();
		collector.m_TagsToCollect.Add("Gobbler");
		StickyBomb bomb = go.AddComponent<StickyBomb>();
		bomb.m_AttractDelay = 0.2f;
		bomb.m_Attraction = 42f;
		go.SetActive(true);
		GameObject target = new GameObject("Target") { tag = "Gobbler" };
		Collider targetCol = target.AddComponent<SphereCollider>();
		GameObject other = new GameObject("Other");
		Collider otherCol = other.AddComponent<SphereCollider>();
		try
		{
			Physics.Touch(bombCol, targetCol);
			Physics.Touch(bombCol, otherCol);
			GameFixture.Frames(2);
			Assert.Equal(1, collector.Collection.Count);
			Assert.NotEqual(42f, b.m_Attraction);
			Assert.True(GameFixture.Run(() => b.m_Attraction == 42f, 30));

			Physics.Separate(bombCol, targetCol);
			GameFixture.Frames(2);
			Assert.Equal(0, collector.Collection.Count);
			b.m_Attraction = 0f;
			GameFixture.Frames(2);
			Assert.Equal(0f, b.m_Attraction);
		}
		finally
		{
			Kill(bubble, target, other);
		}
	}

	[Fact]
	public void DetonatorExplodesItsBombAndTimedBombsGoOffAlone()
	{
		GameObject world = BubbleWorld();
		GameObject bomb = new GameObject("TimedBomb");
		bomb.AddComponent<ExplodeOnTimer>().m_Delay = 100f;
		GameObject det = new GameObject("Detonator");
		det.transform.SetParent(bomb.transform, false);
		Collider detCol = Trigger<SphereCollider>(det);
		det.AddComponent<BombDetonator>();
		GameObject timed = new GameObject("ShortBomb");
		timed.SetActive(false);
		timed.AddComponent<ExplodeOnTimer>().m_Delay = 0.1f;
		timed.SetActive(true);
		GameObject gobbler = new GameObject("Gobbler") { tag = "Gobbler" };
		Collider gobCol = gobbler.AddComponent<SphereCollider>();
		try
		{
			Physics.Touch(detCol, gobCol);
			GameFixture.Frames(2);
			Assert.True(bomb == null);
			Assert.True(GameFixture.Run(() => timed == null, 20));
		}
		finally
		{
			Kill(bomb, timed, gobbler, world);
		}
	}

	[Fact]
	public void SpinnersTurnOnceActivatedAtARandomisedSpeed()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Spinner");
		Spinner spinner = go.AddComponent<Spinner>();
		spinner.enabled = false;
		SpinnerBehavior behaviour = go.AddComponent<SpinnerBehavior>();
		behaviour.m_MinSpeed = 60f;
		behaviour.m_MaxSpeed = 120f;
		GameObject act = new GameObject("Activator");
		act.SetActive(false);
		act.AddComponent<SpinnerActivator>().m_SpinnersToEnable = new List<GameObject> { go, null };
		try
		{
			GameFixture.Frames(1);
			Assert.InRange(spinner.m_SpinVelocity, 60f, 120f);
			Assert.Equal(Quaternion.identity, go.transform.localRotation);
			act.SetActive(true);
			GameFixture.Frames(30);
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
		GameFixture.Boot();
		GameObject go = new GameObject("Looker");
		go.SetActive(false);
		Collider col = Trigger<SphereCollider>(go, 10f);
		go.AddComponent<OnTriggerCollector>();
		go.AddComponent<BubbleLookAt>().m_TurnRate = 1000f;
		go.AddComponent<LookAtCollection>();
		go.SetActive(true);
		GameObject near = new GameObject("Near");
		near.transform.position = new Vector3(3f, 0f, 0f);
		Collider nearCol = near.AddComponent<SphereCollider>();
		GameObject far = new GameObject("Far");
		far.transform.position = new Vector3(0f, 0f, -8f);
		Collider farCol = far.AddComponent<SphereCollider>();
		try
		{
			GameFixture.Frames(2);
			Physics.Touch(col, farCol);
			Physics.Touch(col, nearCol);
			GameFixture.Frames(20);
			Assert.True(Vector3.Dot(go.transform.forward, new Vector3(1f, 0f, 0f)) > 0.999f);
			Physics.Separate(col, nearCol);
			Physics.Separate(col, farCol);
			GameFixture.Frames(20);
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
		GameObject world = BubbleWorld();
		GameObject go = new GameObject("Activator");
		go.SetActive(false);
		Collider col = Trigger<SphereCollider>(go);
		ObjectActivator activator = go.AddComponent<ObjectActivator>();
		activator.ObjectToActivate = new GameObject("Shown");
		WindVolume wind = Volume(go, "Wind");
		wind.m_Wind = new Vector3(0f, 2f, 0f);
		activator.m_WindObject = wind.gameObject;
		go.SetActive(true);
		GameObject player = new GameObject("ActPlayer") { tag = "Player" };
		Collider playerCol = player.AddComponent<SphereCollider>();
		try
		{
			GameFixture.Frames(1);
			Assert.False(activator.ObjectToActivate.activeSelf);
			Physics.Touch(col, playerCol);
			GameFixture.Frames(2);
			Assert.True(activator.ObjectToActivate.activeSelf);
			Physics.Separate(col, playerCol);
			GameFixture.Frames(2);
			Assert.False(activator.ObjectToActivate.activeSelf);
			Assert.Equal(Vector3.zero, wind.m_Wind);
			Physics.Touch(col, playerCol);
			GameFixture.Frames(2);
			Assert.Equal(new Vector3(0f, 2f, 0f), wind.m_Wind);
		}
		finally
		{
			Kill(go, player, activator.ObjectToActivate, world);
		}
	}

	[Fact]
	public void HoldersDrawTheirItemsInAndLetThemGo()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("ObjectHolder");
		Collider col = Trigger<SphereCollider>(go, 2f);
		ObjectHolder holder = go.AddComponent<ObjectHolder>();
		holder.m_layermask = ~0;
		GameObject item = new GameObject("Item");
		item.transform.position = new Vector3(1f, 0f, 0f);
		Collider itemCol = item.AddComponent<BoxCollider>();
		Rigidbody itemBody = item.AddComponent<Rigidbody>();
		itemBody.useGravity = false;
		itemBody.drag = 0.05f;
		item.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up } };
		item.AddComponent<ObjectHolderItem>();

		GameObject bh = new GameObject("BubbleHolder");
		bh.transform.position = new Vector3(0f, 5f, 0f);
		BubbleHolder bubbleHolder = bh.AddComponent<BubbleHolder>();
		GameObject bubbleObj = new GameObject("Held");
		Bubble bubble = bubbleObj.AddComponent<Bubble>();
		Rigidbody bubbleBody = bubbleObj.AddComponent<Rigidbody>();
		bubbleBody.useGravity = false;
		try
		{
			Physics.Touch(col, itemCol);
			GameFixture.Frames(10);
			Assert.Single(holder.Items);
			Assert.Equal(holder.m_liftDrag, itemBody.drag);
			Assert.True(itemBody.velocity.y > 0f);
			Physics.Separate(col, itemCol);
			GameFixture.Frames(2);
			Assert.Empty(holder.Items);
			Assert.Equal(0.05f, itemBody.drag);

			bubbleHolder.Hold(bubble);
			Assert.False(bubble.enabled);
			Assert.True(GameFixture.Run(() => (bubbleBody.position - bh.transform.position).magnitude < 0.05f, 120));
			bubbleHolder.Hold(null);
			Assert.True(bubble.enabled);
			Assert.Null(bubbleHolder.HeldBubble);
		}
		finally
		{
			Kill(go, item, bh, bubbleObj);
		}
	}
}
