/*
 * Exercises level gadgets inside a throwaway world object that each test's constructor builds and
 * Dispose destroys again; the world holds a ThreadManager that does not run on its own thread, and
 * a BubbleManager. Tests place their objects around y = 500. Dispose therefore kills only bubbles
 * above y = 400 and leaves other bubbles in the shared scene alone. Bubbles come from one lazily
 * built prefab popped through ObjectPoolManager, with their velocity and own gravity zeroed so
 * they stay where they are put. Physics.Touch and Physics.Separate drive triggers, Input.SetButton
 * drives buttons, and GameFixture.Frames and GameFixture.Run advance time, where Run polls a
 * condition for up to a given number of frames.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

/// <summary>
/// Level gadgets: the claimable holder, the unlock gate, the stepped shape show, the random
/// scaler, scene overrides, the turret, the laser line and the snow minion spawner.
/// </summary>
public class GadgetTests : System.IDisposable
{
	/// <summary>
	/// Shared by every test and instance: BubblePrefab builds it once, and the shown code never
	/// destroys it, so every Spawn pops copies of the same prefab.
	/// </summary>
	static GameObject s_Bubble;
	readonly GameObject world;

	/// <summary>
	/// xUnit constructs the class once per test, so each test starts with its own world,
	/// ThreadManager and BubbleManager, and the shared fixture is booted before any of them.
	/// </summary>
	public GadgetTests()
	{
		GameFixture.Boot();
		world = new GameObject("GadgetWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
	}

	public void Dispose()
	{
		// The y > 400 filter matches the height the tests use, so bubbles other code placed lower
		// in the scene survive the teardown.
		foreach (Bubble b in Object.FindObjectsOfType<Bubble>())
			if (b.transform.position.y > 400f)
				b.KillNow();
		Object.DestroyImmediate(world);
		GameFixture.Frames(1);
	}

	static GameObject BubblePrefab()
	{
		// The prefab is built once and cached. A size variation of 0 keeps every copy the same
		// size, and a Rigidbody without gravity keeps the copies from falling.
		if (s_Bubble == null)
		{
			s_Bubble = Program.Prefab("GadgetBubble");
			s_Bubble.tag = "Bubble";
			s_Bubble.AddComponent<SphereCollider>().radius = 0.5f;
			s_Bubble.AddComponent<Rigidbody>().useGravity = false;
			s_Bubble.AddComponent<Bubble>().m_SizeVariation = 0f;
		}
		return s_Bubble;
	}

	static Bubble Spawn(Vector3 at)
	{
		// Velocity and the bubble's own gravity are zeroed on every pop, not just when the prefab
		// is made, so a reused pooled bubble stays at the given point until a gadget moves it.
		Bubble bubble = ObjectPoolManager.Pop(BubblePrefab(), at, Quaternion.identity).GetComponent<Bubble>();
		bubble.Body.velocity = Vector3.zero;
		bubble.m_Gravity = Vector3.zero;
		return bubble;
	}

	/// <summary>
	/// Deactivating before parenting lets callers add and configure components before their Awake
	/// and OnEnable run. Parenting without keeping the world position, then setting the position,
	/// puts the object at the absolute point given whatever its parent's transform.
	/// </summary>
	GameObject Child(string name, Vector3 at, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent((parent ?? world).transform, false);
		go.transform.position = at;
		return go;
	}

	/// <summary>
	/// Matches by name prefix, so a menu whose name is the prefab's with something appended still
	/// counts. Returns null when no open menu matches.
	/// </summary>
	static MenuHandler Opened(GameObject prefab)
	{
		foreach (MenuHandler m in Singleton<MenuManager>.Instance.GetComponentsInChildren<MenuHandler>())
			if (m.name.StartsWith(prefab.name))
				return m;
		return null;
	}

	/// <summary>
	/// Hold shrinks the pulse responder's sphere from 3 to m_RadiusOnHold 0.25 and disables the
	/// bubble. Within 120 frames it pulls the bubble from 2 units away to within 0.05 of the
	/// holder. Hold(null) releases the bubble and re-enables it.
	/// </summary>
	[Fact]
	public void ClaimableHolderPullsTheBubbleInAndShrinksItsPulseCollider()
	{
		GameObject holderObj = Child("Holder", new Vector3(0f, 500f, 0f));
		ClaimableHolder holder = holderObj.AddComponent<ClaimableHolder>();
		holder.m_RadiusOnHold = 0.25f;
		Bubble bubble = Spawn(new Vector3(2f, 500f, 0f));
		GameObject pulse = new GameObject("Pulse");
		pulse.transform.SetParent(bubble.transform, false);
		SphereCollider mutable = pulse.AddComponent<SphereCollider>();
		mutable.radius = 3f;
		pulse.AddComponent<MusicPulseResponder>();
		try
		{
			holder.Hold(bubble);
			Assert.Equal(0.25f, mutable.radius);
			Assert.False(bubble.enabled);
			Assert.True(GameFixture.Run(() => (bubble.transform.position - holderObj.transform.position).magnitude < 0.05f, 120));
			holder.Hold(null);
			Assert.True(bubble.enabled);
		}
		finally
		{
			// The bubble goes back to the pool rather than being destroyed, so the extra pulse
			// child is destroyed here to keep it off later pops.
			Object.DestroyImmediate(pulse);
		}
	}

	/// <summary>
	/// The gate compares the avatar scaler's bubble count with m_BubblesNeeded 10. At a count of 3
	/// a touch opens only the failure screen. At 12, a touch straight after the last check opens
	/// nothing. After 200 frames a touch opens the prompt, and a Fire1 press then opens the success
	/// screen.
	/// </summary>
	[Fact]
	public void UnlockGateShowsFailureThenPromptAndTheSuccessScreenOnFire()
	{
		// The avatar rig is built inactive with Avatar and Scaler disabled, so ResetChildObjects
		// wires the scaler child while only the test changes m_BubbleCount.
		GameObject avatarObj = Child("UnlockAvatar", Vector3.zero, active: false);
		avatarObj.tag = "Avatar";
		Avatar avatar = avatarObj.AddComponent<Avatar>();
		avatar.enabled = false;
		Scaler scaler = Child("Scaler", Vector3.zero, avatarObj).AddComponent<Scaler>();
		scaler.enabled = false;
		avatarObj.SetActive(true);
		avatar.ResetChildObjects();
		scaler.m_BubbleCount = 3;

		GameObject failed = Program.Prefab("UnlockFailed"), prompt = Program.Prefab("UnlockPrompt"), success = Program.Prefab("UnlockSuccess");
		foreach (GameObject p in new[] { failed, prompt, success })
			p.AddComponent<MenuHandler>();
		GameObject gate = Child("Gate", new Vector3(0f, 500f, 0f));
		SphereCollider gateCol = gate.AddComponent<SphereCollider>();
		gateCol.isTrigger = true;
		UnlockTransform unlock = gate.AddComponent<UnlockTransform>();
		unlock.m_BubblesNeeded = 10;
		unlock.m_FailedScreenPrefab = failed;
		unlock.m_PressAForTransform = prompt;
		unlock.m_SucccessScreenPrefab = success;
		Collider bubble = Spawn(new Vector3(0f, 500f, 0f)).GetComponent<Collider>();
		try
		{
			GameFixture.Frames(1);
			// One frame is enough for the gate to read the scaler's starting count of 3.
			Assert.Equal(3, unlock.m_CurrentBubbles);
			Physics.Touch(gateCol, bubble);
			GameFixture.Frames(2);
			Physics.Separate(gateCol, bubble);
			Assert.NotNull(Opened(failed));
			Assert.Null(Opened(prompt));

			scaler.m_BubbleCount = 12;
			Physics.Touch(gateCol, bubble);
			GameFixture.Frames(2);
			Physics.Separate(gateCol, bubble);
			Assert.Null(Opened(prompt)); // within three seconds of the last check
			GameFixture.Frames(200);
			Physics.Touch(gateCol, bubble);
			GameFixture.Frames(2);
			Physics.Separate(gateCol, bubble);
			Assert.NotNull(Opened(prompt));
			Assert.Null(Opened(success));

			// The button is held for one frame and released; the success screen is open one frame
			// after the release.
			Input.SetButton("Fire1", true);
			GameFixture.Frames(1);
			Input.SetButton("Fire1", false);
			GameFixture.Frames(1);
			Assert.NotNull(Opened(success));
		}
		finally
		{
			// Every menu whose name starts with Unlock is closed whatever the assertions reached,
			// so no screen stays open for later tests that look menus up by name.
			foreach (MenuHandler m in Singleton<MenuManager>.Instance.GetComponentsInChildren<MenuHandler>())
				if (m.name.StartsWith("Unlock"))
					MenuManager.CloseMenu(m);
			GameFixture.Frames(2);
		}
	}

	/// <summary>
	/// At start the stepped object is hidden, shape 0 is active and the head is shown. A Fire4
	/// press shows the stepped object, hides the head and sets the follow distance to 40. The
	/// shapes then advance every 0.2 s up to index 2, after which the head returns, the index goes
	/// back to 0, and the camera returns to distance 22 and height 13.5.
	/// </summary>
	[Fact]
	public void SteppedShowStepsThroughItsShapesOnFire4AndRestoresHeadAndCamera()
	{
		// The rig stays inactive until every reference is set, so the show's Awake and Start see
		// all of them.
		GameObject rig = Child("SteppedRig", Vector3.zero, active: false);
		SteppedObjectEnable show = rig.AddComponent<SteppedObjectEnable>();
		show.m_SteppedObject = Child("Stepped", Vector3.zero, rig);
		show.m_Head = Child("Head", Vector3.zero, rig);
		show.m_AttractorMan = Child("AttractorMan", Vector3.zero, rig);
		show.m_AttractorMan.AddComponent<CameraFollow>().enabled = false;
		show.m_Shapes = new[] { Child("S0", Vector3.zero, show.m_SteppedObject), Child("S1", Vector3.zero, show.m_SteppedObject), Child("S2", Vector3.zero, show.m_SteppedObject) };
		show.m_TimeInterval = 0.2f;
		rig.SetActive(true);
		GameFixture.Frames(1);
		Assert.False(show.m_SteppedObject.activeSelf);
		Assert.True(show.m_Shapes[0].activeSelf && !show.m_Shapes[1].activeSelf);
		// The result is not asserted; this is only a bounded wait.
		GameFixture.Run(() => show.m_Head.activeSelf && show.ShapeIndex == 0 && show.m_Shapes[0].activeSelf, 120);
		GameFixture.Frames(60); // the start run is over

		Input.SetButton("Fire4", true);
		GameFixture.Frames(1);
		Input.SetButton("Fire4", false);
		CameraFollow follow = show.m_AttractorMan.GetComponent<CameraFollow>();
		Assert.True(show.m_SteppedObject.activeSelf);
		Assert.False(show.m_Head.activeSelf);
		Assert.Equal(40f, follow.m_DesiredDistance);
		Assert.True(GameFixture.Run(() => show.ShapeIndex == 2, 60));
		Assert.True(show.m_Shapes[2].activeSelf && !show.m_Shapes[0].activeSelf);
		Assert.True(GameFixture.Run(() => show.m_Head.activeSelf, 60));
		Assert.False(show.m_SteppedObject.activeSelf);
		Assert.Equal(0, show.ShapeIndex);
		Assert.Equal(22f, follow.m_DesiredDistance);
		Assert.Equal(13.5f, follow.m_DesiredTargetHeight);
		// A second press restarts the wait rather than running a second chain that skips shapes.
		for (int i = 0; i < 2; i++)
		{
			Input.SetButton("Fire4", true);
			GameFixture.Frames(1);
			Input.SetButton("Fire4", false);
			GameFixture.Frames(1);
		}
		// After two presses and 12 more frames only one step has been taken, so ShapeIndex reads
		// 1.
		GameFixture.Frames(12);
		Assert.Equal(1, show.ShapeIndex);
	}

	/// <summary>
	/// After one frame the scaler has given the collider child a kinematic Rigidbody without
	/// gravity. After 600 frames the x and z scales lie in 0.7 to 1.7, while y, with scaleY off, is
	/// still exactly 1.
	/// </summary>
	[Fact]
	public void RandomScalerEasesEnabledAxesIntoItsRangeAndPinsColliderParts()
	{
		GameObject go = Child("RandomScaler", Vector3.zero);
		GameObject part = Child("Part", Vector3.zero, go);
		part.AddComponent<BoxCollider>();
		RandomScaler scaler = go.AddComponent<RandomScaler>();
		scaler.scaleY = false;
		GameFixture.Frames(1);
		Rigidbody body = part.GetComponent<Rigidbody>();
		Assert.True(body.isKinematic);
		Assert.False(body.useGravity);
		GameFixture.Frames(600);
		Vector3 s = go.transform.localScale;
		Assert.InRange(s.x, 0.7f, 1.7f);
		Assert.InRange(s.z, 0.7f, 1.7f);
		Assert.Equal(1f, s.y);
	}

	/// <summary>
	/// GetOverride returns the m_Value of a matching entry and null for an unknown name. An
	/// oscillator enabled under the root picks up the entry keyed OscillateColour0_EmissionColor,
	/// so colour 0 of its first setup turns blue while colour 1 reads red.
	/// </summary>
	[Fact]
	public void SceneOverridesRecolourOscillatorsUnderThem()
	{
		GameObject root = Child("OverrideRoot", Vector3.zero);
		ComponentOverride over = root.AddComponent<ComponentOverride>();
		over.m_Overrides = new[]
		{
			new ComponentOverride.Override { m_Override = "Snow", m_Value = "Ground" },
			new ComponentOverride.Override { m_Override = "OscillateColour0_EmissionColor", m_Color = Color.blue },
		};
		Assert.Equal("Ground", over.GetOverride("Snow"));
		Assert.Null(over.GetOverride("Cloud"));
		// The lamp is added inactive so the oscillator already has its setup colour when it is
		// enabled and reads the overrides.
		GameObject lamp = Child("Lamp", Vector3.zero, root, false);
		LightOscillator osc = lamp.AddComponent<LightOscillator>();
		osc.m_Colours.Add(new LightOscillator.SetupColour());
		lamp.SetActive(true);
		Assert.True(GameFixture.Run(() => osc.m_Colours[0].m_Color0 == Color.blue, 120));
		Assert.Equal(Color.red, osc.m_Colours[0].m_Color1);
	}

	/// <summary>
	/// With the target 10 ahead on z and a range of 20, the gun first turns from +x to face it and
	/// fires nothing within 12 frames, then throws one bubble along +z faster than 20. With the
	/// target moved to 30 it stops firing. With nothing to throw, its ray pops a bubble at z 3
	/// before the wall at z 6 and leaves the one at z 9.
	/// </summary>
	[Fact]
	public void TurretAimsAndThrowsWhileInRangeAndItsRayPopsBubbles()
	{
		GameObject target = Child("GunTarget", new Vector3(0f, 500f, 10f));
		GameObject gunObj = Child("Gun", new Vector3(0f, 500f, 0f));
		gunObj.transform.rotation = Quaternion.LookRotation(new Vector3(1f, 0f, 0f));
		GunScript gun = gunObj.AddComponent<GunScript>();
		gun.m_Target = target;
		gun.m_Range = 20f;
		gun.m_Radius = 1f;
		gun.m_TargetDelay = 0.1f;
		gun.m_ShootDelay = 0.3f;
		gun.m_ToThrow = BubblePrefab();
		// Bubbles are counted rather than tracked, because a shot is a pooled copy of the same
		// prefab that Spawn uses.
		int before = Object.FindObjectsOfType<Bubble>().Length;
		GameFixture.Frames(12);
		Assert.True(Vector3.Dot(gunObj.transform.forward, new Vector3(0f, 0f, 1f)) > 0.99f); // aimed
		Assert.Equal(before, Object.FindObjectsOfType<Bubble>().Length);
		GameFixture.Frames(8);
		List<Bubble> shot = new List<Bubble>(Object.FindObjectsOfType<Bubble>());
		Assert.Equal(before + 1, shot.Count);
		// The shot is picked out by its height and its forward speed along z.
		Bubble thrown = shot.Find(b => b.transform.position.y > 400f && b.Body.velocity.z > 20f);
		Assert.NotNull(thrown);

		target.transform.position = new Vector3(0f, 500f, 30f); // out of range: no more shots
		// Killing the first shot means any bubble still live above y = 400 after 40 frames would
		// have to be a new one.
		thrown.KillNow();
		GameFixture.Frames(40);
		Assert.Null(System.Array.Find(Object.FindObjectsOfType<Bubble>(), b => b.transform.position.y > 400f && b.enabled && b.gameObject.activeInHierarchy));

		target.transform.position = new Vector3(0f, 500f, 10f);
		gun.m_ToThrow = null;
		gunObj.AddComponent<SphereCollider>(); // its own body does not stop the ray
		GameObject wall = new GameObject("Wall"); // a root of its own: one under the gun's root counts as the gun
		wall.transform.position = new Vector3(0f, 500f, 6f);
		wall.AddComponent<BoxCollider>();
		Bubble near = Spawn(new Vector3(0f, 500f, 3f)), behind = Spawn(new Vector3(0f, 500f, 9f));
		Assert.True(GameFixture.Run(() => !near.gameObject.activeInHierarchy, 60));
		GameFixture.Frames(30);
		Assert.True(behind.gameObject.activeInHierarchy); // the wall stops the ray
		// The wall is not under world, so Dispose would not remove it; it is destroyed here.
		Object.DestroyImmediate(wall);
	}

	/// <summary>
	/// After one frame both line widths are 0.2. The line's two points follow the world positions
	/// of startPoint and endPoint, so moving the end transform to (7, 0, 0) moves point 1 while
	/// point 0 stays at (1, 2, 3).
	/// </summary>
	[Fact]
	public void LaserLineFollowsItsTwoPoints()
	{
		GameObject laser = Child("Laser", Vector3.zero);
		LineRenderer line = Child("Line", Vector3.zero, laser).AddComponent<LineRenderer>();
		line.positionCount = 2;
		laserScript script = laser.AddComponent<laserScript>();
		script.startPoint = Child("From", new Vector3(1f, 2f, 3f)).transform;
		script.endPoint = Child("To", new Vector3(4f, 5f, 6f)).transform;
		GameFixture.Frames(1);
		Assert.Equal(0.2f, line.startWidth);
		Assert.Equal(0.2f, line.endWidth);
		script.endPoint.position = new Vector3(7f, 0f, 0f);
		GameFixture.Frames(1);
		Assert.Equal(new Vector3(1f, 2f, 3f), line.GetPosition(0));
		Assert.Equal(new Vector3(7f, 0f, 0f), line.GetPosition(1));
	}

	/// <summary>
	/// The switch's enable list holds the snow particle effect, which stays hidden after the first
	/// frame. Once LevelLoaded is signalled and the player touches the switch, Popped turns true
	/// within 240 frames and the effect is playing.
	/// </summary>
	[Fact]
	public void SnowSpawnerPlaysItsHiddenEffectsWhenItsSwitchPops()
	{
		GameObject spawnerObj = Child("SnowSpawner", new Vector3(0f, 500f, 0f), active: false);
		spawnerObj.AddComponent<SphereCollider>().isTrigger = true;
		SnowMinionSpawner spawner = spawnerObj.AddComponent<SnowMinionSpawner>();
		GameObject switchObj = Child("Switch", new Vector3(0f, 500f, 0f), spawnerObj);
		SphereCollider switchCol = switchObj.AddComponent<SphereCollider>();
		switchCol.isTrigger = true;
		ObjectEnableSwitch sw = switchObj.AddComponent<ObjectEnableSwitch>();
		ParticleSystem effect = Child("Snow", Vector3.zero, spawnerObj).AddComponent<ParticleSystem>();
		sw.m_ObjectsToEnable = new List<GameObject> { effect.gameObject };
		sw.m_ObjectsToDisable = new List<GameObject>();
		GameObject player = Child("SnowPlayer", new Vector3(0f, 500f, 0f));
		player.tag = "Player";
		SphereCollider playerCol = player.AddComponent<SphereCollider>();
		spawnerObj.SetActive(true);
		GameFixture.Frames(1);
		Assert.False(effect.gameObject.activeSelf); // hidden until the pop
		GameFlow.SignalEvent("LevelLoaded");
		Physics.Touch(switchCol, playerCol);
		Assert.True(GameFixture.Run(() => spawner.Popped, 240));
		Physics.Separate(switchCol, playerCol);
		Assert.True(effect.isPlaying);
	}
}
