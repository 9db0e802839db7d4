/*
 * Exercises player joining, device takeover, input maps, key conflicts, pending data and saves
 * through the game's static session and input managers. Keys and pad states are set by hand and
 * frames are stepped between steps. The tests share one booted game, so player 0 may already exist
 * when a test starts. Each test therefore joins with its own key or pad and then reads player 0.
 * Input, data paths, save folders and objects changed by a test are put back in finally blocks.
 */
using System.IO;
using Discord;
using Discord.DInput;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class PlayerTests
{
	/// <summary>
	/// Builds a connected pad state. Buttons not asked for stay released, and only the left stick's
	/// X and the left trigger take the given values.
	/// </summary>
	static GamePadState Pad(bool start = false, bool a = false, float stickX = 0f, float trigger = 0f)
	{
		GamePadState s = new GamePadState { IsConnected = true };
		s.Buttons.Start = start ? ButtonState.Pressed : ButtonState.Released;
		s.Buttons.A = a ? ButtonState.Pressed : ButtonState.Released;
		s.ThumbSticks.Left.X = stickX;
		s.Triggers.Left = trigger;
		return s;
	}

	/// <summary>
	/// Presses Start on the given pad for the join, then resets the pad to a default state, which
	/// is not connected.
	/// </summary>
	static void JoinWithPad(PlayerIndex pad)
	{
		Join(() => GamePad.SetState(pad, Pad(start: true)), () => GamePad.SetState(pad, new GamePadState()));
	}

	[Fact]
	public void KeyboardJoinsPlayerZeroWithClaimedDataAndDefaultPreferences()
	{
		GameFixture.Boot();
		// Pending data reaches the session a join creates; a player 0 left by another test
		// takes the pending data before the keyboard takes it over, so it is set again below.
		bool taken = PlayerSessionManager.AnyPlayers;
		PlayerSessionManager.SetPendingData("PendingValue", 7);
		Join(() => Input.SetKey(KeyCode.Space, true), () => Input.SetKey(KeyCode.Space, false));
		if (taken && PlayerSessionManager.GetPlayer(0).Data.GetInt("PendingValue") != 7)
			PlayerSessionManager.SetPendingData("PendingValue", 7);

		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		Assert.NotNull(player);
		Assert.Equal(PlayerInputDevice.MouseKeyboard, player.m_InputDevice);
		Assert.True(InputSystem.IsPlayerUsingMouseKeyboard(0));
		// A new player starts with default preferences: full music volume and a stored screen
		// width.
		Assert.Equal(1.0f, player.Prefs.GetFloat("musicVolume"));
		Assert.True(player.Prefs.ContainsInt("screenResX"));
		// The sound engine's global control value must match the player's music volume preference.
		Assert.Equal(player.Prefs.GetFloat("musicVolume"), AkSoundEngine.GlobalRTPCs["UserControlVolume"]);
		// Pending data set before or after the join ends up on player 0.
		Assert.Equal(7, BubblesGame.GetPlayerDataInt("PendingValue"));
		Assert.Equal(7, player.Data.GetInt("PendingValue"));
		// Nothing is left pending once player 0 holds the value.
		Assert.False(PlayerSessionManager.HasPendingData);
	}

	[Fact]
	public void PadStartTakesPlayerZeroOverFromTheKeyboard()
	{
		// Return puts player 0 on the keyboard first, so the pad join below is a takeover, not a
		// new player.
		Join(() => Input.SetKey(KeyCode.Return, true), () => Input.SetKey(KeyCode.Return, false));
		PlayerInputDevice changed = PlayerInputDevice.None;
		PlayerDeviceDelegate onNew = (p, d) => { };
		// Records the device of the last player whose device changed; the new-player callback does
		// nothing.
		PlayerDeviceDelegate onChange = (p, d) => changed = d;
		InputSystem.ListenForPlayerDevice(onNew, onChange);

		// An unseen pad joins only on Start or A.
		Join(() => GamePad.SetState(PlayerIndex.Four, new GamePadState { IsConnected = true, Triggers = { Left = 1f } }), () => GamePad.SetState(PlayerIndex.Four, new GamePadState()));
		// A pad that only pulls its trigger leaves player 0 on the keyboard.
		Assert.Equal(PlayerInputDevice.MouseKeyboard, PlayerSessionManager.GetPlayer(0).m_InputDevice);

		JoinWithPad(PlayerIndex.Four);
		// Listening stops before the assertions, so a failing assertion does not leave the
		// delegates registered.
		InputSystem.StopListeningForPlayerDevice(onNew, onChange);
		// PlayerIndex.Four maps to the zero-based Gamepad3 and pad ID 3.
		Assert.Equal(PlayerInputDevice.Gamepad3, changed);
		Assert.Equal(PlayerInputDevice.Gamepad3, PlayerSessionManager.GetPlayer(0).m_InputDevice);
		Assert.True(InputSystem.IsPlayerUsingPad(0));
		Assert.Equal(3, InputSystem.GetPlayerPadID(0));
		Assert.False(InputSystem.IsPlayerUsingMouseKeyboard(0));
	}

	[Fact]
	public void ClaimedInputMapReadsThePlayersPadUntilItsFilterIsBlocked()
	{
		JoinWithPad(PlayerIndex.Three);
		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		// Four views read the same pad through different source kinds: A as a button, left stick X
		// as an axis, the left trigger as a value, and A again through a value-button source.
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		def.m_Views.Add(View("jump", ChannelType.Button, s => s.InitAsGamepadButton(GamepadButton.Button_A)));
		def.m_Views.Add(View("move", ChannelType.Axis, s => s.InitAsGamepadAxis(GamepadAxis.ThumbStick_Left_X, 1f)));
		def.m_Views.Add(View("charge", ChannelType.Value, s => s.InitAsGamepadAxisButton(GamepadAxis.Triggers_Left)));
		def.m_Views.Add(View("fire", ChannelType.Button, s => s.InitAsGamepadValueButton(GamepadButton.Button_A, 1f)));
		GameObject obj = new GameObject("Controls");
		// The object stays inactive while the map is added and configured, so its definitions and
		// activation filter are in place before it is enabled.
		obj.SetActive(false);
		InputMap map = obj.AddComponent<InputMap>();
		map.m_Definitions = new System.Collections.Generic.List<InputMapDefinition> { def };
		map.m_ActivationFilter = "playerTestControls";
		obj.SetActive(true);
		// Jump press and release callback counts. released is checked after each block and after
		// the object is released.
		int pressed = 0, released = 0;
		map.ListenForPressed("jump", n => pressed++);
		map.ListenForReleased("jump", n => released++);
		try
		{
			// A held, stick at -0.5 and trigger at 0.8. The pad keeps this state for the frames
			// below until it is reset.
			GamePad.SetState(PlayerIndex.Three, Pad(a: true, stickX: -0.5f, trigger: 0.8f));
			GameFixture.Frames(2);
			// Not claimed and not global: nothing is read.
			Assert.False(map.GetInput<InputButton>("jump").Value);

			// Claiming the object gives the map player 0's pad. Two frames let the press be read
			// and reported once.
			player.AssignGameObject(obj);
			GameFixture.Frames(2);
			Assert.Equal(0, map.PlayerID);
			Assert.True(map.GetInput<InputButton>("jump").Value);
			Assert.Equal(1, pressed);
			Assert.Equal(-0.5f, map.GetInput<InputAxis>("move").Value);
			// The trigger is read as the trigger, not as the button of the same index (Back).
			Assert.Equal(0.8f, map.GetInput<InputValue>("charge").Value, 3);
			// A button source in a button channel is read as that button, not as the axis of its index.
			Assert.True(map.GetInput<InputButton>("fire").Value);

			// Blocking the filter drops the held button, which counts as the first release.
			InputSystem.Filter.BlockFilter("playerTestControls");
			GameFixture.Frames(1);
			Assert.False(map.GetInput<InputButton>("jump").Value);
			Assert.Equal(1, released);
			InputSystem.Filter.UnblockFilter("playerTestControls");
			// After unblocking, the still-held A reads as pressed again.
			GameFixture.Frames(2);
			Assert.True(map.GetInput<InputButton>("jump").Value);
			// Blocked on the update that released the button: released once; on the update that
			// pressed it: released by the block.
			GamePad.SetState(PlayerIndex.Three, Pad());
			// Steps until the pad release is read, taking released to 2. A block on that same
			// update must not count it again, so released stays at 2.
			Assert.True(Run(() => !map.GetInput<InputButton>("jump").Value));
			InputSystem.Filter.BlockFilter("playerTestControls");
			Assert.Equal(2, released);
			InputSystem.Filter.UnblockFilter("playerTestControls");
			GamePad.SetState(PlayerIndex.Three, Pad(a: true));
			// Steps until the new press is read. Blocking now releases the button, taking released
			// to 3.
			Assert.True(Run(() => map.GetInput<InputButton>("jump").Value));
			InputSystem.Filter.BlockFilter("playerTestControls");
			Assert.Equal(3, released);
			InputSystem.Filter.UnblockFilter("playerTestControls");
			GameFixture.Frames(2);

			// Releasing the object unclaims the map and releases the still-held jump, the fourth
			// release.
			player.ReleaseGameObject(obj);
			Assert.False(map.IsClaimed);
			Assert.Equal(4, released);
		}
		finally
		{
			// Pad Three goes back to a default, disconnected state so later code sees no input
			// from it.
			GamePad.SetState(PlayerIndex.Three, new GamePadState());
			Object.DestroyImmediate(obj);
		}
	}

	[Fact]
	public void AKeyBindingConflictsWithAnAxisOnTheSameKey()
	{
		// Single channels are built from views without a map. Jump uses Space alone; lean uses A
		// and Space as its two sides.
		InputChannel jump = View("jump", ChannelType.Button, s => s.InitAsKeyboardButton(KeyCode.Space, "")).m_ChannelX;
		InputChannel lean = View("lean", ChannelType.Axis, s => s.InitAsKeyboardAxis(KeyCode.A, KeyCode.Space, 1f, "")).m_ChannelX;
		IntValueSet jumpKeys = new IntValueSet(), leanKeys = new IntValueSet();
		// A single key has its own mapping, which the axis using it as one side contains.
		Assert.Equal(1, jump.GetMappingHash(jumpKeys));
		Assert.Equal(2, lean.GetMappingHash(leanKeys));
		// Lean's keys containing jump's keys is what makes the two bindings conflict.
		Assert.True(leanKeys.Contains(jumpKeys));
	}

	[Fact]
	public void InputWorkerKeepsRunningAfterTheSystemIsDisabledAndEnabledAgain()
	{
		GameFixture.Boot();
		// The system is turned off and on again, and one frame is stepped before the worker is
		// read.
		InputSystem.Instance.enabled = false;
		InputSystem.Instance.enabled = true;
		GameFixture.Frames(1);
		// The worker thread is read by reflection from a private instance field.
		System.Threading.Thread worker = (System.Threading.Thread)typeof(InputSystem)
			.GetField("m_UpdateThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(InputSystem.Instance);
		// The new worker waits for its next frame instead of ending at once.
		Assert.False(worker.Join(200));
	}

	[Fact]
	public void PendingDataAndPreferencesSavedByTheManagerLoadBack()
	{
		GameFixture.Boot();
		// A fresh directory under the temp path, unique by a GUID, holds every file this test
		// writes.
		string saved = Application.persistentDataPath, dir = Path.Combine(Path.GetTempPath(), "player-tests-" + System.Guid.NewGuid());
		// What is pending now is saved aside under "before" and loaded back at the end.
		Application.persistentDataPath = Path.Combine(dir, "before");
		PlayerSessionManager.SavePendingData();
		Application.persistentDataPath = dir;
		try
		{
			// No save yet: the load fails and drops the pending data, as for a new game.
			PlayerSessionManager.SetPendingData("Stale", 1);
			Assert.False(PlayerSessionManager.LoadPendingPlayerData());
			Assert.False(PlayerSessionManager.HasPendingData);
			// Saved values are level 3, status Key and music volume 0.5. The changes made after
			// the save must be undone by the load.
			PlayerSessionManager.SetPendingData("LevelID", 3);
			PlayerSessionManager.AddPendingStatus("Key");
			PlayerSessionManager.SetPendingPrefs("musicVolume", 0.5f);
			PlayerSessionManager.SavePendingData();
			PlayerSessionManager.SetPendingData("LevelID", 9);
			PlayerSessionManager.SetPendingPrefs("musicVolume", 1f);
			Assert.True(PlayerSessionManager.LoadPendingPlayerData());
			Assert.Equal(3, PlayerSessionManager.GetPendingDataInt("LevelID"));
			Assert.True(PlayerSessionManager.GetPendingStatus("Key"));
			Assert.Equal(0.5f, PlayerSessionManager.GetPendingPrefsFloat("musicVolume"));
		}
		finally
		{
			// Loads back the pending data saved aside at the start, then restores the data path
			// and deletes the temp directory with all it holds.
			Application.persistentDataPath = Path.Combine(dir, "before");
			PlayerSessionManager.LoadPendingPlayerData();
			Application.persistentDataPath = saved;
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void GameSaveGoesNowhereBehindTheLauncherCheckAndLoadStartsANewGame()
	{
		// W joins or keeps a keyboard player 0, so the player data calls below have a player to
		// act on.
		Join(() => Input.SetKey(KeyCode.W, true), () => Input.SetKey(KeyCode.W, false));
		string folder = Path.Combine(Path.GetTempPath(), "player-tests-slots-" + System.Guid.NewGuid());
		// The launcher stub's save folder points to a path that does not exist yet. Whether
		// SaveGame creates it shows whether anything was written.
		string savedFolder = UPlayPluginStub.GetSaveFolder();
		UPlayPluginStub.SetSaveFolder(folder);
		try
		{
			BubblesGame.SetPlayerDataValue("LevelID", 2);
			Assert.Equal(2, PlayerSessionManager.GetPlayer(0).Data.GetInt("LevelID"));
			BubblesGame.BubblesInstance.SaveGame();
			Assert.False(Directory.Exists(folder));

			// With nothing saved, loading fails and fills new-game data: IsNewGame is set and
			// GameVersion is built from the change list number.
			Assert.False(BubblesGame.LoadPlayerData());
			Assert.True(BubblesGame.GetPlayerDataBool("IsNewGame"));
			Assert.Equal("CL." + VersionInfo.ChangeListNumber, BubblesGame.GetPlayerDataString("GameVersion"));
		}
		finally
		{
			UPlayPluginStub.SetSaveFolder(savedFolder);
		}
	}

	[Fact]
	public void ObjectsClaimedByThePlayerLeadBackToIt()
	{
		Join(() => Input.SetKey(KeyCode.S, true), () => Input.SetKey(KeyCode.S, false));
		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		// The player-specific component sits on a child of the root, not on the root itself.
		GameObject root = new GameObject("Avatar");
		GameObject trail = new GameObject("Trail");
		trail.transform.SetParent(root.transform, false);
		PlayerSpecificMonoBehaviour part = trail.AddComponent<PlayerSpecificMonoBehaviour>();
		// Prop is never claimed and is used for the nearest-player lookups.
		GameObject loose = new GameObject("Prop");
		GameObject seen = null;
		PlayerRootDelegate onRoot = r => seen = r;
		player.AddNewPlayerRootHandler(onRoot);
		try
		{
			// Assigning the root calls the registered handler with that root.
			player.AssignPlayerRoot(root);
			Assert.Same(root, seen);
			Assert.Same(player, PlayerSessionManager.GetPlayerFromContext(part));
			Assert.Equal(0, part.PlayerID);
			// An object nobody claims belongs to the nearest player only when asked.
			Assert.Null(PlayerSessionManager.GetPlayerFromContext(loose));
			Assert.Same(player, PlayerSessionManager.GetPlayerFromContext(loose, true));
			Vector3 position;
			Assert.True(PlayerSessionManager.GetNearestPlayerPosition(loose.transform.position, out position));
			// The nearest position reported is the player's focus-follow complete position.
			Assert.Equal(player.FocusFollow.CompletePosition, position);

			// Releasing and destroying the root unclaims its components and clears the player's
			// root.
			player.ReleaseAndDestroyGameObject(root);
			Assert.False(part.IsClaimed);
			Assert.Null(player.PlayerRoot);
		}
		finally
		{
			player.RemoveNewPlayerRootHandler(onRoot);
			Object.DestroyImmediate(loose);
			// The release may already have destroyed root; Unity's overloaded bool test skips it
			// then.
			if (root)
				Object.DestroyImmediate(root);
		}
	}
}
