/*
 * Tests of avatar movement and spawning, driven by simulated XInput pad state on PlayerIndex.Two.
 * They cover stick steering and hover height, the jump cooldown, spawning through the play
 * instance and handing over to the play camera, and ExampleAvatar's walking speed. Rig builds the
 * world and stores it in the world field, then Go assigns the avatar to player 0 and activates it.
 * xUnit creates a new instance for each test and calls Dispose afterwards, which resets the pad
 * and destroys the world.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class MovementTests : System.IDisposable
{
	/// <summary>
	/// The root of what the test built; Dispose destroys it. Rig sets it through its out argument,
	/// and the spawn test assigns it directly.
	/// </summary>
	GameObject world;

	public void Dispose()
	{
		// Resets the pad to a disconnected default state, so held input does not carry into the
		// next test.
		GamePad.SetState(PlayerIndex.Two, new GamePadState());
		Object.DestroyImmediate(world);
	}

	/// <summary>
	/// A connected pad with the left stick's X at x and the A button pressed or released.
	/// </summary>
	static GamePadState Pad(float x = 0f, bool a = false)
	{
		GamePadState s = new GamePadState { IsConnected = true };
		s.ThumbSticks.Left.X = x;
		s.Buttons.A = a ? ButtonState.Pressed : ButtonState.Released;
		return s;
	}

	/// <summary>
	/// A terrain slab with its top at y = 0 and an inactive avatar rig over it: eye (body, sphere),
	/// camera focus, attractor set (eye height 1), pad input map ("Move", "Jump") and a
	/// MoveController. The caller adds parts, then Go() claims it for player 0 and starts it.
	/// </summary>
	Avatar Rig()
	{
		Avatar avatar = AvatarRig("Movement", out world, ground: true, gravity: true, visuals: false);
		// Player 0's play instance hands it its view, which steering maps the stick through.
		Assert.NotNull(BubblesGame.BubblesInstance.GetPlayInstance().View);
		GameObject root = avatar.gameObject;
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		// Jump reads pad button A. Move takes X from the left stick's X axis, and a second source
		// adds the left stick's Y to its Y channel.
		def.m_Views.Add(View("Jump", ChannelType.Button, s => s.InitAsGamepadButton(GamepadButton.Button_A)));
		InputMapDefinition.ViewDefinition move = View("Move", ChannelType.Axis2D, s => s.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_X, 1f));
		InputChannelSource y = new InputChannelSource();
		y.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_Y, 1f);
		move.m_ChannelY.AddSource(y);
		def.m_Views.Add(move);
		root.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition> { def };
		Under<MoveController>(root, "Move");
		return avatar;
	}

	static void Go(Avatar avatar)
	{
		// Assigned to player 0 before activation, so the rig is already claimed when activation
		// runs its components' Awake and OnEnable.
		PlayerSessionManager.GetPlayer(0).AssignGameObject(avatar.gameObject);
		avatar.gameObject.SetActive(true);
		avatar.ResetChildObjects();
	}

	[Fact]
	public void StickMovesTheAvatarAlongTheViewAndTheEyeHoversOverTheGround()
	{
		Avatar avatar = Rig();
		Go(avatar);
		GameFixture.Frames(60);
		Assert.True(avatar.State.Check(AvatarStateFlag.OnGround));
		Assert.True(avatar.State.Check(AvatarStateFlag.OverJumpable));
		// The eye height is 1 and the ground top is 0, so the body settles at y ≈ 1.
		Assert.Equal(1f, avatar.Body.position.y, 1);
		GamePad.SetState(PlayerIndex.Two, Pad(x: 1f));
		GameFixture.Frames(90);
		// The expected heading is the full right stick (1, 0) mapped through player 0's view and
		// flattened onto the XZ plane.
		Vector3 expected = GameViewManager.Instance.GetFirstPlayerView(0).MapInputIntoXZViewFlat(new Vector2(1f, 0f), Vector3.up);
		Vector3 flat = new Vector3(avatar.Body.velocity.x, 0f, avatar.Body.velocity.z);
		Assert.True(Vector3.Dot(flat.normalized, expected.normalized) > 0.95f, "moving " + flat);
		// The speed at full stick, checked to one decimal place.
		Assert.Equal(4f, flat.magnitude, 1);
		Assert.Equal(1f, avatar.Body.position.y, 1);
	}

	[Fact]
	public void JumpButtonLaunchesFromTheGroundOnceACooldown()
	{
		Avatar avatar = Rig();
		avatar.gameObject.AddComponent<AbilityController>();
		Jump jump = Under<Jump>(avatar.gameObject, "Jump");
		jump.m_Cooldown = 3f;
		jump.m_InitialStrength = 4f;
		Go(avatar);
		int jumps = 0;
		// Counts the Jump events raised on the avatar object.
		EventManager.Listen("Jump", avatar.gameObject, () => ++jumps);
		GameFixture.Frames(30);
		GamePad.SetState(PlayerIndex.Two, Pad(a: true));
		GameFixture.Frames(3);
		Assert.Equal(1, jumps);
		Assert.True(avatar.State.Check(AvatarStateFlag.Jumping));
		// With an initial strength of 4, upward speed must exceed 3 within three frames of the
		// press.
		Assert.True(avatar.Body.velocity.y > 3f, "rising at " + avatar.Body.velocity.y);
		GamePad.SetState(PlayerIndex.Two, Pad());
		GameFixture.Frames(2);
		Assert.False(avatar.State.Check(AvatarStateFlag.Jumping));
		// Landed and pressed again inside the cooldown: no jump; after it, a jump.
		Assert.True(GameFixture.Run(() => !avatar.State.Check(AvatarStateFlag.OnGround), 60));
		Assert.True(GameFixture.Run(() => avatar.State.Check(AvatarStateFlag.OnGround), 120));
		GamePad.SetState(PlayerIndex.Two, Pad(a: true));
		GameFixture.Frames(3);
		// Pressed after landing but within the 3-unit cooldown, so the count stays at 1.
		Assert.Equal(1, jumps);
		GamePad.SetState(PlayerIndex.Two, Pad());
		// After 150 more frames the cooldown has passed, and the next press counts a second jump.
		GameFixture.Frames(150);
		GamePad.SetState(PlayerIndex.Two, Pad(a: true));
		GameFixture.Frames(3);
		Assert.Equal(2, jumps);
	}

	[Fact]
	public void PlayInstanceSpawnsTheAvatarAtASpawnPointAndHandsOverToThePlayCamera()
	{
		PadPlayer();
		world = new GameObject("SpawnWorld");
		Transform spawn = Under<SpawnLocation>(world, "Spawn").transform;
		spawn.position = new Vector3(5f, 0f, 5f);
		GameObject prefab = Program.Prefab("MovementTestsAvatar");
		// The prefab's Avatar is added disabled.
		prefab.AddComponent<Avatar>().enabled = false;
		Transform focus = Under<CameraFocus>(prefab, "Focus").transform;
		BubblesGame game = BubblesGame.BubblesInstance;
		// The game's avatar prefab is swapped for this test and restored in finally.
		GameObject saved = game.m_AvatarPrefab;
		game.m_AvatarPrefab = prefab;
		PlayInstance instance = game.GetPlayInstance();
		try
		{
			instance.SpawnBubbleAvatar();
			GameObject avatar = instance.m_Avatar;
			Assert.Same(avatar.GetComponent<Avatar>(), Avatar.Instance);
			Assert.Same(PlayerSessionManager.GetPlayer(0), PlayerSessionManager.GetPlayerFromContext(avatar));
			Assert.Equal(spawn.position, avatar.transform.position);
			LevelOverviewCamera overview = instance.GetComponentInChildren<LevelOverviewCamera>();
			Assert.Same(avatar.GetComponentInChildren<CameraFocus>().transform, overview.m_ThingToTrack);
			Assert.True(GameFixture.Run(() => instance.CanSwitchToPlayCamera(), 300));
			instance.SwitchToPlayCamera();
			CameraMonoBehaviour play = System.Array.Find(instance.GetComponentsInChildren<CameraMonoBehaviour>(), c => !(c is LevelOverviewCamera));
			// The play camera sits at the spawn point (5, 0, 5) offset by (0, 1.5, -3).
			Assert.Equal(new Vector3(5f, 1.5f, 2f), play.transform.position);
			Assert.Same(PlayerSessionManager.GetPlayer(0), PlayerSessionManager.GetPlayerFromContext(play.gameObject));
			instance.Unspawn();
			Assert.Null(overview.m_ThingToTrack);
			GameFixture.Frames(1);
			// A destroyed Unity object compares equal to null only after the frame step.
			Assert.True(avatar == null);
		}
		finally
		{
			// Also runs after a test that passed, where Unspawn was already called, so a second
			// call must be tolerated.
			instance.Unspawn();
			game.m_AvatarPrefab = saved;
			// Set by the spawn; left on, any pad would join later tests.
			InputSystem.AllowAnyInputToStart = false;
		}
	}

	[Fact]
	public void ExampleAvatarWalksAtItsSpeedPerSecond()
	{
		Avatar rig = Rig();
		GameObject root = rig.gameObject;
		// Removes the MoveController child and, because rig is the component, only the Avatar
		// component. ExampleAvatar then drives the root alone.
		Object.DestroyImmediate(root.GetComponentInChildren<MoveController>(true).gameObject);
		Object.DestroyImmediate(rig);
		root.AddComponent<CameraFocus>();
		root.AddComponent<ExampleAvatar>();
		// Assigned directly rather than through Go, because there is no Avatar left for
		// ResetChildObjects.
		PlayerSessionManager.GetPlayer(0).AssignGameObject(root);
		root.SetActive(true);
		GameFixture.Frames(2);
		Vector3 start = root.transform.position;
		GamePad.SetState(PlayerIndex.Two, Pad(x: 1f));
		GameFixture.Frames(60);
		// Up to 10 units in a second (less while the smoothing catches up), not 10 a frame.
		Assert.InRange((root.transform.position - start).magnitude, 7f, 10.01f);
	}
}
