/*
 * Tests avatar parts driven by a pad (the wheel mover, the Joy pupil's stick, jump, sleep and
 * interest behaviour, the eye copier, the companion collider and the jump pulse spawner) plus
 * wall, bone, trip-wire and squish gadgets. Rig builds an inactive player-0 avatar whose input map
 * reads the left stick, and Go assigns it to player 0, activates it and resets its children. Stick
 * input is fed through GamePad.SetState on PlayerIndex.Two, which Dispose resets along with
 * destroying the world object. Tests that need FindWithTag to return their own Player or BubbleMan
 * untag the other objects with Claim and restore the tags in a finally block.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class JoyTests : System.IDisposable
{
	/// <summary>
	/// Set through AvatarRig's out parameter or by the tests that build their own world; Dispose
	/// destroys whichever one was set.
	/// </summary>
	GameObject world;

	public void Dispose()
	{
		// The pad is reset to a default state so a stick left deflected cannot move the next
		// test's avatar.
		GamePad.SetState(PlayerIndex.Two, new GamePadState());
		Object.DestroyImmediate(world);
	}

	/// <summary>
	/// IsConnected makes the state read as a live pad; only the left stick's X is set and every
	/// other input keeps its default.
	/// </summary>
	static GamePadState Pad(float x = 0f)
	{
		GamePadState s = new GamePadState { IsConnected = true };
		s.ThumbSticks.Left.X = x;
		return s;
	}

	/// <summary>An inactive avatar rig of player 0 over a terrain slab (top at y = 0): eye (body
	/// without gravity, sphere, eye visuals) at (0, 1, 0), camera focus, attractor set and a pad
	/// input map with "Move" on the left stick.</summary>
	Avatar Rig()
	{
		Avatar avatar = AvatarRig("Joy", out world, ground: true, gravity: false, visuals: true);
		// Player 0's play instance hands it its view, which the stick is mapped through.
		Assert.NotNull(BubblesGame.BubblesInstance.GetPlayInstance().View);
		GameObject root = avatar.gameObject;
		// One definition holding a 2D-axis view named Move: X comes from the left stick's X
		// through View, and Y from the left stick's Y is added here, both at scale 1.
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		InputMapDefinition.ViewDefinition move = View("Move", ChannelType.Axis2D, s => s.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_X, 1f));
		InputChannelSource y = new InputChannelSource();
		y.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_Y, 1f);
		move.m_ChannelY.AddSource(y);
		def.m_Views.Add(move);
		root.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition> { def };
		return avatar;
	}

	/// <summary>
	/// The avatar is given to player 0 before it is activated. ResetChildObjects then runs, and two
	/// frames let the parts start before a test reads them.
	/// </summary>
	static void Go(Avatar avatar)
	{
		PlayerSessionManager.GetPlayer(0).AssignGameObject(avatar.gameObject);
		avatar.gameObject.SetActive(true);
		avatar.ResetChildObjects();
		GameFixture.Frames(2);
	}

	/// <summary>
	/// The flat world direction that a full right stick maps to through player 0's first view,
	/// normalised. The tests compare velocities and facings with it by dot product.
	/// </summary>
	static Vector3 StickDirection()
	{
		return GameViewManager.Instance.GetFirstPlayerView(0).MapInputIntoXZViewFlat(new Vector2(1f, 0f), Vector3.up).normalized;
	}

	/// <summary>Joy's pupil under the eye, with the body it turns and its animator.</summary>
	static Joy AddJoy(Avatar avatar)
	{
		Joy joy = Under<Joy>(avatar.m_Eye, "Pupil");
		joy.m_Body = Under<Transform>(avatar.gameObject, "JoyBody").gameObject;
		joy.m_Animator = joy.gameObject.AddComponent<Animator>();
		return joy;
	}

	/// <summary>
	/// Gravity is turned on so the eye settles on the slab: after 60 frames it is on the ground
	/// with the body at y about 1 and the focus in chase style. A full right stick for 90 frames
	/// gives a flat velocity of 4 along StickDirection. A full left stick for 150 frames reverses
	/// it and negates the ground speed.
	/// </summary>
	[Fact]
	public void WheelDrivesAlongTheStickAndBacksUpWithoutTurningRound()
	{
		Avatar avatar = Rig();
		avatar.m_Eye.GetComponent<Rigidbody>().useGravity = true;
		Under<MoveControllerWheel>(avatar.gameObject, "Wheel");
		Go(avatar);
		GameFixture.Frames(60);
		Assert.True(avatar.State.Check(AvatarStateFlag.OnGround));
		// The last argument is the number of decimal places compared, so 0.95 to 1.05 passes.
		Assert.Equal(1f, avatar.Body.position.y, 1);
		Assert.True(avatar.Focus.m_chaseStyle);
		GamePad.SetState(PlayerIndex.Two, Pad(x: 1f));
		GameFixture.Frames(90);
		Vector3 flat = new Vector3(avatar.Body.velocity.x, 0f, avatar.Body.velocity.z);
		Assert.True(Vector3.Dot(flat.normalized, StickDirection()) > 0.95f, "moving " + flat);
		Assert.Equal(4f, flat.magnitude, 1);
		// The wheel faces whichever way along the stick is nearer its facing, and keeps it:
		// reversing the stick backs up, so the ground speed changes sign.
		float speed = avatar.GroundSpeed;
		Assert.Equal(4f, Mathf.Abs(speed), 1);
		GamePad.SetState(PlayerIndex.Two, Pad(x: -1f));
		GameFixture.Frames(150);
		Assert.True(Vector3.Dot(avatar.Body.velocity.normalized, StickDirection()) < -0.95f);
		Assert.Equal(-speed, avatar.GroundSpeed, 1);
	}

	[Fact]
	public void JoyPushesThePupilTowardsTheStickFacesItAndSinksOnAJump()
	{
		Avatar avatar = Rig();
		Joy joy = AddJoy(avatar);
		Go(avatar);
		// Ten frames with the stick centred leave Joy idle before any input.
		GameFixture.Frames(10);
		Assert.True(joy.IsIdle);
		GamePad.SetState(PlayerIndex.Two, Pad(x: 1f));
		GameFixture.Frames(1);
		// One lerp a frame at the outward rate (1/6) towards the edge pusher's first step (1/6) of the reach.
		Assert.Equal(0.4f / 36, (joy.transform.position - avatar.m_Eye.transform.position).magnitude, 4);
		GameFixture.Frames(59);
		Assert.False(joy.IsIdle);
		Vector3 offset = joy.transform.position - avatar.m_Eye.transform.position;
		// Pushed out to the rim less the edge margin: 0.5 - 0.1.
		Assert.Equal(0.4f, offset.magnitude, 2);
		Assert.True(Vector3.Dot(offset.normalized, StickDirection()) > 0.95f, "pupil at " + offset);
		Assert.True(Vector3.Dot(joy.m_Body.transform.forward, StickDirection()) > 0.95f);
		// The Jump event sinks the pupil more than 0.2 below the eye within 6 frames through
		// m_CurrentCurve, which clears within 40 more frames.
		EventManager.Invoke("Jump", avatar.gameObject);
		GameFixture.Frames(6);
		Assert.True(joy.transform.position.y < avatar.m_Eye.transform.position.y - 0.2f, "pupil at " + joy.transform.position);
		Assert.NotNull(joy.m_CurrentCurve);
		Assert.True(GameFixture.Run(() => joy.m_CurrentCurve == null, 40));
		// The blink pulses within m_BlinkMax seconds.
		Assert.True(GameFixture.Run(() => joy.m_Animator.GetBool("blinking"), 200));
	}

	/// <summary>
	/// With m_SleepyTime 1, resting puts Joy to sleep within 90 frames. The Attracting flag wakes
	/// it on the next frame, and clearing the flag puts it back to sleep on the very next frame
	/// without waiting m_SleepyTime again.
	/// </summary>
	[Fact]
	public void JoyFallsAsleepAfterRestingAndAnAttractionWakesIt()
	{
		Avatar avatar = Rig();
		Joy joy = AddJoy(avatar);
		joy.m_SleepyTime = 1f;
		Go(avatar);
		Assert.True(GameFixture.Run(() => joy.IsAsleep, 90));
		avatar.State.Enable(AvatarStateFlag.Attracting);
		GameFixture.Frames(1);
		Assert.False(joy.IsAsleep);
		avatar.State.Disable(AvatarStateFlag.Attracting);
		GameFixture.Frames(1);
		Assert.True(joy.IsAsleep);
	}

	/// <summary>
	/// Both foci sit on the Objects layer that m_LayerToCheck selects, 0.8 to either side of the
	/// eye. The near one at +x has a score multiplier of 0, yet it becomes the look-at target. With
	/// the camera chance and random offset at 0, the body faces +x after 60 more frames.
	/// </summary>
	[Fact]
	public void JoyInterestTurnsTheEyeToAZeroMultiplierFocusInRange()
	{
		Avatar avatar = Rig();
		Joy joy = AddJoy(avatar);
		JoyInterest interest = joy.gameObject.AddComponent<JoyInterest>();
		interest.m_LookAtCameraChance = 0f;
		interest.m_RandomOffset = 0f;
		interest.m_FixedInterest = Under<Transform>(world, "Fixed").gameObject;
		interest.m_LayerToCheck = 1 << LayerMask.NameToLayer("Objects");
		SphereCollider far = Under<SphereCollider>(world, "Far");
		far.gameObject.AddComponent<JoyInterestFocus>();
		SphereCollider near = Under<SphereCollider>(world, "Near");
		near.gameObject.AddComponent<JoyInterestFocus>().m_ScoreMultiplier = 0f;
		near.transform.position = new Vector3(0.8f, 1f, 0f);
		far.transform.position = new Vector3(-0.8f, 1f, 0f);
		near.gameObject.layer = far.gameObject.layer = LayerMask.NameToLayer("Objects");
		Go(avatar);
		Assert.True(GameFixture.Run(() => joy.m_LookAtTransform == near.transform, 60));
		GameFixture.Frames(60);
		Assert.True(joy.m_Body.transform.forward.x > 0.95f, "facing " + joy.m_Body.transform.forward);
		// Disabled, it drops its interest.
		interest.enabled = false;
		Assert.Null(joy.m_LookAtTransform);
	}

	/// <summary>
	/// The copier sits at the world position of the eye's LODGroup visuals. At a velocity of 3
	/// along -z it faces -z. A drift of 0.05 along x leaves that facing unchanged.
	/// </summary>
	[Fact]
	public void EyeCopierFollowsTheVisualsAndFacesTheMovement()
	{
		Avatar avatar = Rig();
		EyeCopier copier = Under<EyeCopier>(avatar.gameObject, "Copier");
		Go(avatar);
		avatar.Body.velocity = new Vector3(0f, 0f, -3f);
		GameFixture.Frames(60);
		Transform visuals = avatar.m_Eye.GetComponentInChildren<LODGroup>().transform;
		Assert.Equal(visuals.position, copier.transform.position);
		Assert.True(copier.transform.forward.z < -0.95f, "facing " + copier.transform.forward);
		// Below the turn threshold the last facing is held.
		avatar.Body.velocity = new Vector3(0.05f, 0f, 0f);
		GameFixture.Frames(30);
		Assert.True(copier.transform.forward.z < -0.95f, "facing " + copier.transform.forward);
		avatar.Body.velocity = Vector3.zero;
	}

	/// <summary>
	/// m_YieldTime Update makes the cast run in the frames the test steps. The ceiling is put on
	/// the Terrain layer that m_RaycastLayer selects, so the cast can hit it.
	/// </summary>
	[Fact]
	public void CompanionColliderSitsAtItsOffsetAndIsPulledInUnderACeiling()
	{
		Avatar avatar = Rig();
		AvatarCompanionCollider companion = Under<AvatarCompanionCollider>(avatar.gameObject, "Companion");
		companion.m_YieldTime = AvatarCompanionCollider.YieldTime.Update;
		companion.m_Target = Under<Transform>(world, "Target");
		companion.m_RaycastLayer = 1 << LayerMask.NameToLayer("Terrain");
		Go(avatar);
		GameFixture.Frames(2);
		// Full length: offset 1 + eye radius 0.5 - cast radius 0.2, straight up from the eye.
		Assert.Equal(new Vector3(0f, 2.3f, 0f), companion.m_Target.position);
		BoxCollider ceiling = Under<BoxCollider>(world, "Ceiling");
		// A box 1 thick centred at y 2.5 has its underside at y 2.
		ceiling.transform.position = new Vector3(0f, 2.5f, 0f);
		ceiling.size = new Vector3(4f, 1f, 4f);
		ceiling.gameObject.layer = LayerMask.NameToLayer("Terrain");
		GameFixture.Frames(2);
		// The sphere (radius 0.2) meets the ceiling's underside at 2 after 0.8, plus the tolerance 0.1.
		Assert.Equal(1.9f, companion.m_Target.position.y, 3);
	}

	/// <summary>
	/// The form is listed both in the avatar's TransformManager and in the TransformChangerSettings
	/// mappings, with a marker-carrying pulse prefab. Enabling a JumpPulseSpawner pops that pulse
	/// at the spawner's position (2, 0, 3) at once, before any frame passes.
	/// </summary>
	[Fact]
	public void JumpPulseSpawnerPopsTheActiveFormsPulse()
	{
		Avatar avatar = Rig();
		GameObject form = Program.Prefab("JoyTestsForm");
		form.AddComponent<TransformDefinition>();
		avatar.gameObject.AddComponent<TransformManager>().m_Transforms = new List<GameObject> { form };
		// A SettingsObject is made only when none exists, so one left by earlier tests is reused.
		if (!Singleton<SettingsObject>.Exists)
			Under<SettingsObject>(world, "Settings");
		TransformChangerSettings settings = SettingsObject.GetSettings<TransformChangerSettings>();
		GameObject pulse = Program.Prefab("JoyTestsPulse");
		pulse.AddComponent<JoyTestsMarker>();
		settings.m_TransformMappings.Add(new TransformChangerMapping { m_Transform = form, m_JumpPulsePrefab = pulse });
		// The previous Avatar.Instance is kept and put back in finally, so this test's avatar does
		// not stay the global instance.
		Avatar saved = Avatar.Instance;
		try
		{
			Go(avatar);
			// Set as the play instance's spawn sets it.
			Avatar.Instance = avatar;
			GameObject spawner = new GameObject("PulseSpawner");
			spawner.SetActive(false);
			spawner.transform.SetParent(world.transform, false);
			spawner.transform.position = new Vector3(2f, 0f, 3f);
			spawner.AddComponent<JumpPulseSpawner>();
			spawner.SetActive(true);
			JoyTestsMarker popped = System.Array.Find(Object.FindObjectsOfType<JoyTestsMarker>(), m => m.gameObject.activeInHierarchy);
			Assert.NotNull(popped);
			Assert.Equal(new Vector3(2f, 0f, 3f), popped.transform.position);
			Object.Destroy(popped.gameObject);
		}
		finally
		{
			// The mapping is removed because the settings object can outlive this test.
			settings.m_TransformMappings.RemoveAll(m => m.m_Transform == form);
			Avatar.Instance = saved;
		}
	}

	/// <summary>
	/// This test builds its own world instead of calling Rig. Both bodies touch the checker, but
	/// m_Hits counts only the Brick-tagged one.
	/// </summary>
	[Fact]
	public void WallCheckerCountsBricksOnly()
	{
		GameFixture.Boot();
		world = new GameObject("WallWorld");
		WallManager manager = Under<WallManager>(world, "Walls");
		BoxCollider checker = Under<BoxCollider>(world, "Checker");
		checker.isTrigger = true;
		checker.gameObject.AddComponent<WallChecker>().m_WallManagerObj = manager.gameObject;
		SphereCollider brick = Under<SphereCollider>(world, "Brick");
		brick.tag = "Brick";
		brick.gameObject.AddComponent<Rigidbody>();
		SphereCollider stone = Under<SphereCollider>(world, "Stone");
		stone.gameObject.AddComponent<Rigidbody>();
		GameFixture.Frames(1);
		Physics.Touch(checker, brick);
		Physics.Touch(checker, stone);
		GameFixture.Frames(3);
		Assert.Equal(1, manager.m_Hits);
	}

	/// <summary>Untags every other active object with the tag so FindWithTag finds the given one;
	/// returns them to retag afterwards.</summary>
	static List<GameObject> Claim(GameObject mine, string tag)
	{
		List<GameObject> others = new List<GameObject>();
		// FindWithTag finds only active objects, so mine must be active before this runs. Each
		// other object found is untagged so the next search moves on. The loop stops when mine or
		// nothing comes back, and if mine is found first the returned list is empty.
		for (GameObject found = GameObject.FindWithTag(tag); found != null && found != mine; found = GameObject.FindWithTag(tag))
		{
			others.Add(found);
			found.tag = "Untagged";
		}
		return others;
	}

	/// <summary>
	/// After two frames the head is switched off with no pull. With boneCount at 11, entering the
	/// Bone trigger raises it to 12 and makes the head a pulling trigger at force 40. Leaving drops
	/// the count to 11, switches the head off and gives force 40 to the right hand.
	/// </summary>
	[Fact]
	public void BoneTriggersStepTheSkeletonOneBoneAtATime()
	{
		GameFixture.Boot();
		world = new GameObject("SkeletonWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		GameObject player = new GameObject("SkeletonPlayer");
		player.SetActive(false);
		player.transform.SetParent(world.transform, false);
		player.tag = "Player";
		SphereCollider body = player.AddComponent<SphereCollider>();
		player.AddComponent<Rigidbody>();
		SkeletonControl skeleton = player.AddComponent<SkeletonControl>();
		string[] names = { "m_Head", "m_Chest", "m_Body", "m_LeftHip", "m_LeftThigh", "m_LeftFoot", "m_RigthHip", "m_RightThigh", "m_RightFoot", "m_RightArm", "m_RightHand", "m_LeftArm", "m_LeftHand" };
		foreach (string name in names)
		{
			BoxCollider bone = Under<BoxCollider>(player, name);
			bone.gameObject.AddComponent<BubbleAttractor>().m_ForceConstant = 5f;
			// GetField looks up a public instance field by its exact name, so a name with no
			// matching field gives null and SetValue then throws.
			typeof(SkeletonControl).GetField(name).SetValue(skeleton, bone.gameObject);
		}
		BoxCollider trigger = Under<BoxCollider>(world, "Bone");
		trigger.isTrigger = true;
		trigger.gameObject.AddComponent<Bone>();
		player.SetActive(true);
		List<GameObject> others = Claim(player, "Player");
		try
		{
			GameFixture.Frames(2);
			Assert.False(skeleton.m_Head.GetComponent<BoxCollider>().enabled);
			Assert.Equal(0f, skeleton.m_Head.GetComponent<BubbleAttractor>().m_ForceConstant);
			skeleton.boneCount = 11;
			Physics.Touch(trigger, body);
			GameFixture.Frames(3);
			// 12: the head alone pulls, as a trigger.
			Assert.Equal(12, skeleton.boneCount);
			BoxCollider head = skeleton.m_Head.GetComponent<BoxCollider>();
			Assert.True(head.enabled && head.isTrigger);
			Assert.Equal(40f, skeleton.m_Head.GetComponent<BubbleAttractor>().m_ForceConstant);
			// Leaving steps down: the right hand takes over from the head.
			Physics.Separate(trigger, body);
			GameFixture.Frames(3);
			Assert.Equal(11, skeleton.boneCount);
			Assert.False(head.enabled);
			Assert.Equal(40f, skeleton.m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant);
		}
		finally
		{
			foreach (GameObject other in others)
				if (other != null)
					other.tag = "Player";
		}
	}

	/// <summary>
	/// Touching the wire with the Player zeroes the limb's force and the ball controller's eye
	/// height. After 300 frames the stun still holds. After 70 more frames the force is back to 40
	/// and the eye height is 8.8.
	/// </summary>
	[Fact]
	public void TripWireStunsTheBubbleManForSixSeconds()
	{
		GameFixture.Boot();
		world = new GameObject("TripWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		GameObject man = new GameObject("BubbleMan");
		man.SetActive(false);
		man.transform.SetParent(world.transform, false);
		man.tag = "BubbleMan";
		man.AddComponent<BallController>().enabled = false;
		ShapeMorpher morpher = man.AddComponent<ShapeMorpher>();
		morpher.m_localSpawner = Under<Transform>(world, "Spawner").gameObject;
		morpher.m_AttractorMan = world;
		morpher.smallBody = Under<Transform>(world, "Small").gameObject;
		morpher.leftFist = Under<BubbleAttractor>(man, "LeftFist").gameObject;
		morpher.rightFist = Under<BubbleAttractor>(man, "RightFist").gameObject;
		BubbleAttractor limb = Under<BubbleAttractor>(man, "Limb");
		limb.m_ForceConstant = 40f;
		BoxCollider wire = Under<BoxCollider>(world, "Wire");
		wire.isTrigger = true;
		wire.gameObject.AddComponent<TripWireStun>();
		SphereCollider player = Under<SphereCollider>(world, "Player");
		player.tag = "Player";
		player.gameObject.AddComponent<Rigidbody>().useGravity = false;
		man.SetActive(true);
		List<GameObject> others = Claim(man, "BubbleMan");
		try
		{
			GameFixture.Frames(2);
			Physics.Touch(wire, player);
			GameFixture.Frames(3);
			Assert.Equal(0f, limb.m_ForceConstant);
			Assert.Equal(0f, morpher.m_BallContoller.EyeHeight);
			GameFixture.Frames(300);
			Assert.Equal(0f, limb.m_ForceConstant);
			GameFixture.Frames(70);
			Assert.Equal(40f, limb.m_ForceConstant);
			Assert.Equal(8.8f, morpher.m_BallContoller.EyeHeight);
			Physics.Separate(wire, player);
			GameFixture.Frames(2);
		}
		finally
		{
			foreach (GameObject other in others)
				if (other != null)
					other.tag = "BubbleMan";
		}
	}

	/// <summary>
	/// The mover shifts 0.1 along x each frame for five frames, carrying a mesh with vertices (1,
	/// 0, 0), (-1, 0, 0) and (0, 0, 1). At full deformation the leading x doubles to 2, the
	/// trailing one stays at -1 and the cross z halves to 0.5. Two frames at rest bring vertex 0
	/// back to (1, 0, 0).
	/// </summary>
	[Fact]
	public void SquishStretchDeformsTheMeshAlongItsMotionAndRestoresItAtRest()
	{
		GameFixture.Boot();
		world = new GameObject("SquishWorld");
		world.AddComponent<Camera>();
		// One camera renders: each camera's render sends OnWillRenderObject, and a second send
		// in the same frame measures no motion.
		Camera[] others = System.Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject != world);
		// Only cameras that were enabled are collected, so finally turns back on exactly those and
		// no others.
		foreach (Camera c in others)
			c.enabled = false;
		try
		{
			GameObject mover = Under<Transform>(world, "Mover").gameObject;
			GameObject floor = new GameObject("Floor");
			floor.SetActive(false);
			floor.transform.SetParent(mover.transform, false);
			MeshFilter filter = floor.AddComponent<MeshFilter>();
			Mesh mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 1f) };
			filter.sharedMesh = mesh;
			floor.AddComponent<MeshRenderer>();
			JoySquishStretch squish = floor.AddComponent<JoySquishStretch>();
			squish.m_Meshes = new[] { filter };
			floor.SetActive(true);
			GameFixture.Frames(2);
			for (int i = 0; i < 5; i++)
			{
				mover.transform.position += new Vector3(0.1f, 0f, 0f);
				GameFixture.Frames(1);
			}
			// 6 units a second past the max 5: full deformation, stretched ahead, squished across.
			Vector3[] v = filter.mesh.vertices;
			Assert.Equal(2f, v[0].x, 3);
			Assert.Equal(-1f, v[1].x, 3);
			Assert.Equal(0.5f, v[2].z, 3);
			GameFixture.Frames(2);
			Assert.Equal(new Vector3(1f, 0f, 0f), filter.mesh.vertices[0]);
		}
		finally
		{
			foreach (Camera c in others)
				if (c != null)
					c.enabled = true;
		}
	}
}

/// <summary>
/// An empty marker, so the test can tell the popped pulse from every other active object by type.
/// </summary>
public class JoyTestsMarker : MonoBehaviour
{
}
