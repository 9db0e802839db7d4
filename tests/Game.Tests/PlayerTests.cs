using System.IO;
using Discord;
using Discord.DInput;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class PlayerTests
{
	static GamePadState Pad(bool start = false, bool a = false, float stickX = 0f, float trigger = 0f)
	{
		GamePadState s = new GamePadState { IsConnected = true };
		s.Buttons.Start = start ? ButtonState.Pressed : ButtonState.Released;
		s.Buttons.A = a ? ButtonState.Pressed : ButtonState.Released;
		s.ThumbSticks.Left.X = stickX;
		s.Triggers.Left = trigger;
		return s;
	}

	/// <summary>Lets InputSystem look for a new device, as the press-start menu does, for the frames given.</summary>
	static void Join(System.Action press, System.Action release)
	{
		GameFixture.Boot();
		// The game scene's ExtrasManager, which preferences reach when a player joins.
		GameObject extras = ExtrasManager.Exists ? null : new GameObject("Extras");
		if (extras != null)
			extras.AddComponent<ExtrasManager>();
		bool check = InputSystem.Instance.m_CheckForNewDevice;
		InputSystem.Instance.m_CheckForNewDevice = true;
		press();
		GameFixture.Frames(2);
		release();
		GameFixture.Frames(2);
		InputSystem.Instance.m_CheckForNewDevice = check;
		if (extras != null)
			Object.DestroyImmediate(extras);
	}

	static void JoinWithPad(PlayerIndex pad)
	{
		Join(() => GamePad.SetState(pad, Pad(start: true)), () => GamePad.SetState(pad, Pad()));
	}

	[Fact]
	public void KeyboardJoinsPlayerZeroWithClaimedDataAndDefaultPreferences()
	{
		GameFixture.Boot();
		PlayerSessionManager.SetPendingData("PendingValue", 7);
		Join(() => Input.SetKey(KeyCode.Space, true), () => Input.SetKey(KeyCode.Space, false));

		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		Assert.NotNull(player);
		Assert.Equal(PlayerInputDevice.MouseKeyboard, player.m_InputDevice);
		Assert.True(InputSystem.IsPlayerUsingMouseKeyboard(0));
		Assert.Equal(1.0f, player.Prefs.GetFloat("musicVolume"));
		Assert.True(player.Prefs.ContainsInt("screenResX"));
		// Pending data set before or after the join ends up on player 0.
		if (PlayerSessionManager.HasPendingData)
			BubblesGame.GetPlayerDataInt("PendingValue");
		Assert.Equal(7, player.Data.GetInt("PendingValue"));
		Assert.False(PlayerSessionManager.HasPendingData);
	}

	[Fact]
	public void PadStartTakesPlayerZeroOverFromTheKeyboard()
	{
		Join(() => Input.SetKey(KeyCode.Return, true), () => Input.SetKey(KeyCode.Return, false));
		PlayerInputDevice changed = PlayerInputDevice.None;
		PlayerDeviceDelegate onNew = (p, d) => { };
		PlayerDeviceDelegate onChange = (p, d) => changed = d;
		InputSystem.ListenForPlayerDevice(onNew, onChange);

		// An unseen pad joins only on Start or A.
		Join(() => GamePad.SetState(PlayerIndex.Two, new GamePadState { IsConnected = true, Triggers = { Left = 1f } }), () => GamePad.SetState(PlayerIndex.Two, Pad()));
		Assert.Equal(PlayerInputDevice.MouseKeyboard, PlayerSessionManager.GetPlayer(0).m_InputDevice);

		JoinWithPad(PlayerIndex.Two);
		InputSystem.StopListeningForPlayerDevice(onNew, onChange);
		Assert.Equal(PlayerInputDevice.Gamepad1, changed);
		Assert.Equal(PlayerInputDevice.Gamepad1, PlayerSessionManager.GetPlayer(0).m_InputDevice);
		Assert.True(InputSystem.IsPlayerUsingPad(0));
		Assert.Equal(1, InputSystem.GetPlayerPadID(0));
		Assert.False(InputSystem.IsPlayerUsingMouseKeyboard(0));
	}

	static InputMapDefinition.ViewDefinition View(string name, ChannelType type, System.Action<InputChannelSource> init)
	{
		InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = name };
		view.m_ChannelX.m_ChannelType = type;
		InputChannelSource source = new InputChannelSource();
		init(source);
		view.m_ChannelX.AddSource(source);
		return view;
	}

	[Fact]
	public void ClaimedInputMapReadsThePlayersPadUntilItsFilterIsBlocked()
	{
		JoinWithPad(PlayerIndex.Three);
		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		def.m_Views.Add(View("jump", ChannelType.Button, s => s.InitAsGamepadButton(GamepadButton.Button_A)));
		def.m_Views.Add(View("move", ChannelType.Axis, s => s.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_X, 1f)));
		def.m_Views.Add(View("charge", ChannelType.Value, s => s.InitAsGamepadAxisButton(GamepadAxis.Triggers_Left)));
		GameObject obj = new GameObject("Controls");
		obj.SetActive(false);
		InputMap map = obj.AddComponent<InputMap>();
		map.m_Definitions = new System.Collections.Generic.List<InputMapDefinition> { def };
		map.m_ActivationFilter = "playerTestControls";
		obj.SetActive(true);
		int pressed = 0, released = 0;
		map.ListenForPressed("jump", n => pressed++);
		map.ListenForReleased("jump", n => released++);
		try
		{
			GamePad.SetState(PlayerIndex.Three, Pad(a: true, stickX: -0.5f, trigger: 0.8f));
			GameFixture.Frames(2);
			// Not claimed and not global: nothing is read.
			Assert.False(map.GetInput<InputButton>("jump").Value);

			player.AssignGameObject(obj);
			GameFixture.Frames(2);
			Assert.Equal(0, map.PlayerID);
			Assert.True(map.GetInput<InputButton>("jump").Value);
			Assert.Equal(1, pressed);
			Assert.Equal(-0.5f, map.GetInput<InputAxis>("move").Value);
			// The trigger is read as the trigger, not as the button of the same index (Back).
			Assert.Equal(0.8f, map.GetInput<InputValue>("charge").Value, 3);

			InputSystem.Filter.BlockFilter("playerTestControls");
			GameFixture.Frames(1);
			Assert.False(map.GetInput<InputButton>("jump").Value);
			Assert.Equal(1, released);
			InputSystem.Filter.UnblockFilter("playerTestControls");
			GameFixture.Frames(2);
			Assert.True(map.GetInput<InputButton>("jump").Value);

			player.ReleaseGameObject(obj);
			Assert.False(map.IsClaimed);
			Assert.Equal(2, released);
		}
		finally
		{
			GamePad.SetState(PlayerIndex.Three, Pad());
			Object.DestroyImmediate(obj);
		}
	}
}
