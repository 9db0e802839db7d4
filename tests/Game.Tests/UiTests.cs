/*
 * Exercises the game's UI components with xunit facts, each of which boots the shared fixture,
 * builds a prefab or object tree in code, fills the component's serialized fields by hand, then
 * drives it through the menu manager, frame stepping or direct calls. Tests that open menus or
 * change player data, prefs, quality settings or the screen snapshot those values first. Their
 * finally blocks close all menus, write the values back and destroy the built objects, so each
 * later test starts from the same global state. The static helpers build a menu prefab named after
 * its handler type, attach a one-button input map, and read whether a child is active.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Title and options screens, device-specific labels, the loading screen, launcher banners,
/// button events, layout and small text setters.
/// </summary>
public class UiTests
{
	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		// The prefab is named "Ui" plus the handler type's name, so OptionsMenuHandler gives
		// "UiOptionsMenuHandler". The button names are passed through unchanged.
		return MenuPrefabNamed<T>("Ui" + typeof(T).Name, buttons);
	}

	/// <summary>
	/// Builds an input map definition at runtime with a single view whose X channel is a button,
	/// names that view after the given button, and makes it the map's only definition.
	/// </summary>
	static InputMap Inputs(GameObject o, string button)
	{
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = button };
		view.m_ChannelX.m_ChannelType = ChannelType.Button;
		def.m_Views.Add(view);
		InputMap map = o.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition> { def };
		return map;
	}

	/// <summary>
	/// Reads activeSelf rather than activeInHierarchy, so a child's own flag counts even under an
	/// inactive parent. A wrong path makes Find return null and the test fail with an exception
	/// instead of reading as hidden.
	/// </summary>
	static bool On(Component root, string path) { return root.transform.Find(path).gameObject.activeSelf; }

	[Fact]
	public void TitleScreenWaitsForAJoinOrShowsTheMainMenuFromProgress()
	{
		GameFixture.Boot();
		PlayerSession player = AnyPlayer();
		string[] keys = { "LevelID", "MaxLevelID", "HighScore" };
		// Snapshots the three progress values in key order so the finally block can write each one
		// back by the same index.
		int[] saved = System.Array.ConvertAll(keys, k => BubblesGame.GetPlayerDataInt(k));
		bool newGame = BubblesGame.GetPlayerDataBool("IsNewGame");
		// The cursor flag is a non-public instance field, so it is read and later restored through
		// reflection to undo whatever the menu leaves in it.
		System.Reflection.FieldInfo cursorField = typeof(InputSystem).GetField("m_AllowMouseMotionAndCursor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		object cursor = cursorField.GetValue(InputSystem.Instance);
		GameObject select = Program.Prefab("UiLevelSelect");
		// The level select only needs a plain MenuHandler, so that clicking LevelSelect has some
		// menu to open on top.
		select.AddComponent<MenuHandler>();
		GameObject prefab = MenuPrefab<PressStartAndMainMenuHandler>("Play", "Bonus", "LevelSelect", "Options", "Credits");
		PressStartAndMainMenuHandler authored = prefab.GetComponent<PressStartAndMainMenuHandler>();
		authored.m_PressStartTextRoot = Child(prefab, "Prompt");
		authored.m_MainMenuRoot = Child(prefab, "Main");
		authored.m_PlayOption = prefab.transform.Find("Play").gameObject;
		authored.m_BonusLevelOption = prefab.transform.Find("Bonus").gameObject;
		authored.m_LevelSelectOption = prefab.transform.Find("LevelSelect").gameObject;
		authored.m_OptionsButton = prefab.transform.Find("Options").gameObject;
		authored.m_CreditsButton = prefab.transform.Find("Credits").gameObject;
		authored.m_LevelSelectPrefab = select;
		// The title handler gets an input map whose only view is named "AButton".
		authored.m_InputMap = Inputs(prefab, "AButton");
		try
		{
			// No saved progress: the prompt shows, and with a player in it covers and closes itself.
			PlayerSessionManager.ClaimPendingDataAndPrefs(player);
			MenuHandler prompt = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			Assert.True(On(prompt, "Prompt") && !On(prompt, "Main"));
			Closed(prompt);

			// Progress taken from the pending data: the main menu, with level select after level 0.
			BubblesGame.SetPlayerDataValue("LevelID", 1);
			BubblesGame.SetPlayerDataValue("MaxLevelID", 0);
			BubblesGame.SetPlayerDataValue("HighScore", 0);
			// Each scenario sets its values and then calls this before opening the menu, so the
			// menu reads progress from the prepared pending data.
			Singleton<PlayerSessionManager>.Instance.PreparePendingPlayerData();
			MenuHandler menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			// With LevelID 1 and MaxLevelID 0 the expected flags read, in lookup order: Main
			// shown, Prompt hidden, Play shown, Bonus hidden, LevelSelect shown.
			Assert.Equal(new[] { true, false, true, false, true }, new[] { On(menu, "Main"), On(menu, "Prompt"), On(menu, "Play"), On(menu, "Bonus"), On(menu, "LevelSelect") });
			// Two frames pass before the selection is checked, giving the menu time to select its
			// default button.
			GameFixture.Frames(2);
			Assert.Same(menu.transform.Find("Play").gameObject, EventSystem.current.currentSelectedGameObject);
			Click(menu, "LevelSelect");
			MenuHandler levels = Open<MenuHandler>();
			// A different handler proves that the click opened the level select as a new menu
			// instead of reusing the title menu.
			Assert.NotSame(menu, levels);
			MenuManager.CloseMenu(levels);
			GameFixture.Frames(2);
			// After the level select closes, selection returns to the LevelSelect button that
			// opened it, not to Play.
			Assert.Same(menu.transform.Find("LevelSelect").gameObject, EventSystem.current.currentSelectedGameObject);
			MenuManager.CloseMenu(menu);

			// On the bonus level Play is hidden and Bonus is selected.
			BubblesGame.SetPlayerDataValue("LevelID", BubblesGame.BubblesInstance.m_BonusLevelNumber);
			Singleton<PlayerSessionManager>.Instance.PreparePendingPlayerData();
			menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			Assert.True(!On(menu, "Play") && On(menu, "Bonus") && On(menu, "LevelSelect"));
			GameFixture.Frames(2);
			Assert.Same(menu.transform.Find("Bonus").gameObject, EventSystem.current.currentSelectedGameObject);
		}
		finally
		{
			// Menus are closed before the data is restored and the prefabs are destroyed, so no
			// open menu still refers to a destroyed prefab.
			MenuManager.CloseAllMenus();
			for (int i = 0; i < keys.Length; ++i)
				BubblesGame.SetPlayerDataValue(keys[i], saved[i]);
			BubblesGame.SetPlayerDataValue("IsNewGame", newGame);
			cursorField.SetValue(InputSystem.Instance, cursor);
			Object.DestroyImmediate(prefab);
			Object.DestroyImmediate(select);
		}
	}

	[Fact]
	public void OptionsShowTheControlsAndApplySavesVSyncAndInvertThenBackUnpauses()
	{
		GameFixture.Boot();
		PlayerSession player = AnyPlayer();
		bool invert = player.Prefs.GetBool("invertCameraY");
		int vsync = QualitySettings.vSyncCount, width = Screen.width, height = Screen.height;
		bool full = Screen.fullScreen;
		GameObject prefab = MenuPrefab<OptionsMenuHandler>("Apply", "Back", "Extras");
		OptionsMenuHandler authored = prefab.GetComponent<OptionsMenuHandler>();
		authored.m_Fullscreen = Child(prefab, "Full").AddComponent<Toggle>();
		authored.m_InvertLook = Child(prefab, "Invert").AddComponent<Toggle>();
		authored.m_VSync = Child(prefab, "VSync").AddComponent<Toggle>();
		// Both switches get a text and four arrow images, a base and a focus image for each side,
		// before the handler is given them.
		foreach (string n in new[] { "Quality", "Resolution" })
		{
			GameObject o = Child(prefab, n);
			SwitchSelector sw = o.AddComponent<SwitchSelector>();
			sw.m_selectedText = o.AddComponent<Text>();
			sw.m_LeftBaseImage = Child(o, "LB").AddComponent<Image>();
			sw.m_LeftFocusImage = Child(o, "LF").AddComponent<Image>();
			sw.m_RightBaseImage = Child(o, "RB").AddComponent<Image>();
			sw.m_RightFocusImage = Child(o, "RF").AddComponent<Image>();
		}
		authored.m_QualitySwitch = prefab.transform.Find("Quality").GetComponent<SwitchSelector>();
		authored.m_ResolutionSwitch = prefab.transform.Find("Resolution").GetComponent<SwitchSelector>();
		authored.m_ApplyButton = prefab.transform.Find("Apply").gameObject;
		authored.m_BackButton = prefab.transform.Find("Back").gameObject;
		authored.m_ExtrasButton = prefab.transform.Find("Extras").gameObject;
		authored.m_ControllerImage = Child(prefab, "Pad");
		authored.m_KeyboardRightImage = Child(prefab, "Right");
		authored.m_KeyboardLeftImage = Child(prefab, "Left");
		authored.m_KeyboardFrenchImage = Child(prefab, "French");
		try
		{
			MenuManager.OpenPlayerMenu(prefab, player, MenuOpenBehavior.addToNewLayer);
			OptionsMenuHandler options = Open<OptionsMenuHandler>();
			// Opening the options menu pauses the game, and the Back click at the end must unpause
			// it.
			Assert.True(PauseManager.IsGamePaused);
			bool pad = InputSystem.IsPlayerUsingPad(player.PlayerID);
			// Exactly one of the pad image and the right-hand keyboard image shows, following
			// IsPlayerUsingPad for this player. The left-hand and French layouts stay hidden.
			Assert.Equal(new[] { pad, !pad, false, false }, new[] { On(options, "Pad"), On(options, "Right"), On(options, "Left"), On(options, "French") });
			// The resolution switch shows the current screen size as "width x height", for example
			// "1920 x 1080".
			Assert.Equal(Screen.width + " x " + Screen.height, options.m_ResolutionSwitch.m_selectedText.text);
			// Extras and Apply both start hidden, and Apply only appears once a setting differs
			// from what is applied.
			Assert.False(On(options, "Extras") || On(options, "Apply"));
			// VSync is set opposite to the saved count. When vSyncCount is 0 the toggle goes on
			// and Apply should give 1, otherwise it goes off and Apply should give 0.
			options.m_VSync.isOn = vsync == 0;
			options.m_InvertLook.isOn = !invert;
			// One frame lets the handler notice the changed toggles and show Apply.
			GameFixture.Frames(1);
			Assert.True(On(options, "Apply"));
			Click(options, "Apply");
			Assert.Equal(vsync == 0 ? 1 : 0, QualitySettings.vSyncCount);
			Assert.Equal(!invert, player.Prefs.GetBool("invertCameraY"));
			GameFixture.Frames(1);
			// After applying, nothing differs any more, so Apply hides again on the next frame.
			Assert.False(On(options, "Apply"));
			Click(options, "Back");
			Closed(options);
			Assert.False(PauseManager.IsGamePaused);
		}
		finally
		{
			MenuManager.CloseAllMenus();
			player.Prefs.Set("invertCameraY", invert);
			QualitySettings.vSyncCount = vsync;
			Screen.SetResolution(width, height, full);
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void DeviceLabelFollowsThePlayersDeviceAndLoadingScreenShowsTheLevelsPage()
	{
		GameFixture.Boot();
		PlayerSession player = AnyPlayer();
		PlayerInputDevice device = player.m_InputDevice;
		int level = BubblesGame.GetPlayerDataInt("LevelID");
		GameObject prefab = MenuPrefab<MenuHandler>();
		GameObject label = Child(prefab, "Label");
		Text text = label.AddComponent<Text>();
		// The label's Text and the DeviceSpecificText sit on the same object, and the latter
		// writes one of its two strings into the former.
		DeviceSpecificText deviceText = label.AddComponent<DeviceSpecificText>();
		deviceText.m_GamepadText = "Press A";
		deviceText.m_KeyMouseText = "Press Space";
		GameObject loading = new GameObject("UiLoading");
		LoadingLevelUISwitcher screen = loading.AddComponent<LoadingLevelUISwitcher>();
		// Three pages with three matching progress markers, chosen by the current LevelID.
		screen.m_Pages = new GameObject[3];
		screen.m_progress = new GameObject[3];
		for (int i = 0; i < 3; ++i)
		{
			screen.m_Pages[i] = Child(loading, "Page" + i);
			screen.m_progress[i] = Child(loading, "Progress" + i);
		}
		screen.m_ControllerImage = Child(loading, "Pad");
		screen.m_KeyboardRightImage = Child(loading, "Right");
		screen.m_KeyboardLeftImage = Child(loading, "Left");
		screen.m_KeyboardFrenchImage = Child(loading, "French");
		screen.m_Disclaimer = Child(loading, "Disclaimer");
		try
		{
			player.m_InputDevice = PlayerInputDevice.MouseKeyboard;
			MenuHandler menu = MenuManager.OpenPlayerMenu(prefab, player, MenuOpenBehavior.addToNewLayer);
			Text shown = menu.transform.Find("Label").GetComponent<Text>();
			// One frame is needed before the label reflects the mouse and keyboard device.
			GameFixture.Frames(1);
			Assert.Equal("Press Space", shown.text);
			// Changing the player's device at runtime is picked up on the next frame, with no
			// reopening of the menu.
			player.m_InputDevice = PlayerInputDevice.Gamepad0;
			GameFixture.Frames(1);
			Assert.Equal("Press A", shown.text);

			BubblesGame.SetPlayerDataValue("LevelID", 1);
			GameFixture.Frames(1);
			// With LevelID 1 only Page1 is shown, and Progress1 is on while Progress0 is off.
			// Progress2 is not checked.
			Assert.Equal(new[] { false, true, false, false, true }, new[] { On(screen, "Page0"), On(screen, "Page1"), On(screen, "Page2"), On(screen, "Progress0"), On(screen, "Progress1") });
			// The loading screen's images follow player 0's device, so the expectation queries
			// player 0 rather than this session's ID.
			bool pad = InputSystem.IsPlayerUsingPad(0);
			Assert.Equal(new[] { pad, !pad, false, false, false }, new[] { On(screen, "Pad"), On(screen, "Right"), On(screen, "Left"), On(screen, "French"), On(screen, "Disclaimer") });
		}
		finally
		{
			player.m_InputDevice = device;
			BubblesGame.SetPlayerDataValue("LevelID", level);
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(loading);
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void LauncherBannersSlideInShowTheirKindAndGoAfterTheirTime()
	{
		GameFixture.Boot();
		GameObject popupObject = new GameObject("UiPopup");
		UPlayPopup popup = popupObject.AddComponent<UPlayPopup>();
		popup.m_Panel = Child(popupObject, "Panel");
		popup.m_Title = Child(popup.m_Panel, "Title").AddComponent<Text>();
		popup.m_Message = Child(popup.m_Panel, "Message").AddComponent<Text>();
		// Init copies the title and the message straight into the two text fields.
		popup.Init("Hello", "Welcome back");
		Assert.Equal(new[] { "Hello", "Welcome back" }, new[] { popup.m_Title.text, popup.m_Message.text });

		string[] parts = { "Action", "Badge", "Reward", "Challenge", "Error", "XPIcon", "PointsIcon", "RewardIcon", "BadgeIcon", "Plain", "RewardBack", "Target" };
		// Every part starts inactive, so any part that ends up active was turned on by Init for
		// the given type and offline flag.
		System.Func<bool, UplayNotification> make = offline =>
		{
			GameObject o = new GameObject("UiNotification");
			UplayNotification n = o.AddComponent<UplayNotification>();
			n.m_Panel = Child(o, "Panel");
			foreach (string part in parts)
				Child(n.m_Panel, part).SetActive(false);
			System.Func<string, GameObject> get = part => n.m_Panel.transform.Find(part).gameObject;
			n.m_ActionTitleRoot = get("Action"); n.m_BadgeTitleRoot = get("Badge"); n.m_RewardTitleRoot = get("Reward");
			n.m_ChallengeTitleRoot = get("Challenge"); n.m_ErrorTitleRoot = get("Error");
			n.m_XPIconRoot = get("XPIcon"); n.m_PointsIconRoot = get("PointsIcon"); n.m_RewardIconRoot = get("RewardIcon"); n.m_BadgeIconRoot = get("BadgeIcon");
			n.m_PlainBack = get("Plain"); n.m_RewardBack = get("RewardBack"); n.m_TargetBack = get("Target");
			n.m_Title = Child(n.m_Panel, "TitleText").AddComponent<Text>();
			n.m_Points = Child(n.m_Panel, "PointsText").AddComponent<Text>();
			n.m_XP = Child(n.m_Panel, "XPText").AddComponent<Text>();
			n.Init(UplayNotification.Type.Reward, "Reward unlocked", offline, 20, 0);
			return n;
		};
		UplayNotification online = make(false), offlineNote = make(true);
		// Lists the active parts in the order of the parts array, so the expected arrays follow
		// that order.
		System.Func<UplayNotification, string[]> shown = n => System.Array.FindAll(parts, p => n.m_Panel.transform.Find(p).gameObject.activeSelf);
		// Online, a reward shows its title root, the points and reward icons and the reward
		// background. The XP and badge icons stay hidden.
		Assert.Equal(new[] { "Reward", "PointsIcon", "RewardIcon", "RewardBack" }, shown(online));
		Assert.Equal("20", online.m_Points.text);
		// Offline, only the reward title root and background remain, and the title text itself is
		// hidden.
		Assert.Equal(new[] { "Reward", "RewardBack" }, shown(offlineNote));
		Assert.False(offlineNote.m_Title.gameObject.activeSelf);

		GameFixture.Frames(2);
		// The starting x is taken after two frames, once both banners have been set up.
		float start = popup.m_Panel.transform.position.x;
		GameFixture.Frames(60);
		// Sixty frames later the popup has moved left from its start and sits left of the screen's
		// right edge.
		Assert.True(popup.m_Panel.transform.position.x < start && popup.m_Panel.transform.position.x < Screen.width);
		// The popup and the online notification end at the same x to three decimal places, so both
		// slide the same way.
		Assert.Equal(popup.m_Panel.transform.position.x, online.m_Panel.transform.position.x, 3);
		// Destroyed Unity objects compare equal to null, so this waits, within the given limit of
		// 400, for all three banners to remove themselves.
		Assert.True(GameFixture.Run(() => popup == null && online == null && offlineNote == null, 400));
	}

	[Fact]
	public void ButtonEventsSignalClicksAndTogglesUnlessTheScreenIsCovered()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("UiButtonEvents");
		// The object stays inactive while its components are added, so all of them are in place
		// before any of them is enabled.
		go.SetActive(false);
		ButtonEventGenerator generator = go.AddComponent<ButtonEventGenerator>();
		Receiver receiver = go.AddComponent<Receiver>();
		go.AddComponent<GameEventMonitor>();
		Toggle toggle = go.AddComponent<Toggle>();
		go.SetActive(true);
		toggle.isOn = true;
		generator.SignalOnClick();
		generator.SignalOnToggle(toggle);
		toggle.isOn = false;
		generator.SignalOnToggle(toggle);
		generator.SignalOnToggle(null);
		// A click gives OnClick. A toggle gives OnToggle followed by OnToggleOn or OnToggleOff
		// according to isOn, and a null toggle gives OnToggle alone.
		Assert.Equal(new[] { "OnClick", "OnToggle", "OnToggleOn", "OnToggle", "OnToggleOff", "OnToggle" }, receiver.Events);

		// The overlay is requested with the generator as its owner and takes effect after a frame.
		// From then on signals are dropped, so the count stays at 6.
		ScreenOverlayManager.RequestOverlay(generator);
		GameFixture.Frames(1);
		generator.SignalOnClick();
		generator.SignalOnToggle(toggle);
		Assert.Equal(6, receiver.Events.Count);
		ScreenOverlayManager.ReleaseOverlay(generator);
		// After the release the overlay clears asynchronously, so the test polls until the screen
		// is no longer partially covered.
		Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void LimitedAspectFitsItsRectInsideTheParentWithinItsRatios()
	{
		GameFixture.Boot();
		GameObject parent = new GameObject("UiAspectParent");
		RectTransform parentRect = parent.AddComponent<RectTransform>();
		// The parent is 400 by 100, a 4:1 ratio.
		parentRect.sizeDelta = new Vector2(400f, 100f);
		GameObject child = Child(parent, "Fitted");
		child.SetActive(false);
		child.AddComponent<RectTransform>();
		UILimitedAspect aspect = child.AddComponent<UILimitedAspect>();
		child.SetActive(true);
		// A wide parent (4:1) is narrowed to the largest ratio allowed, 1.5:1.
		aspect.maxAspectRatio = 1.5f;
		// sizeDelta is relative to the parent. A 1.5 ratio on a height of 100 gives a width of
		// 150, and 150 - 400 = -250, with the height left unchanged.
		Assert.Equal(new Vector2(-250f, 0f), ((RectTransform)child.transform).sizeDelta);
		// A tall parent (1:4) is shortened to the smallest ratio allowed, 1:1.
		parentRect.sizeDelta = new Vector2(100f, 400f);
		aspect.minAspectRatio = 1f;
		// At a 1:1 ratio the width of 100 gives a height of 100, and 100 - 400 = -300, with the
		// width left unchanged.
		Assert.Equal(new Vector2(0f, -300f), ((RectTransform)child.transform).sizeDelta);
		Object.DestroyImmediate(parent);
	}

	[Fact]
	public void KeyValueAndObjectNameLabelsKeepTheirNewTextThroughTheLocaliser()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<MenuHandler>();
		GameObject row = Child(prefab, "Row");
		UIKeyValueTextSetter setter = row.AddComponent<UIKeyValueTextSetter>();
		setter.m_KeyTarget = Child(row, "Key").AddComponent<Text>();
		setter.m_ValueTarget = Child(row, "Value").AddComponent<Text>();
		// A nested UI piece: its fixup hears when the opened menu builds it.
		GameObject named = Child(prefab, "Hat Of Joy");
		NestedUIPrefab nested = named.AddComponent<NestedUIPrefab>();
		nested.m_Prefab = Program.Prefab("UiNestedPiece");
		nested.m_Rename = "Piece";
		UITextToMatchObjectName match = named.AddComponent<UITextToMatchObjectName>();
		match.m_Target = named.AddComponent<Text>();
		MenuHandler menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		try
		{
			// The opened menu is a copy of the prefab, so the setter is looked up again in the
			// menu before it is used.
			setter = menu.GetComponentInChildren<UIKeyValueTextSetter>();
			setter.Set("Bubbles", "12");
			// Localising after setting the text checks that the localiser leaves the new key,
			// value and name text in place.
			MenuLocaliser.LocalizeMenu(menu.gameObject);
			System.Func<string, string> text = n => menu.transform.Find(n).GetComponent<Text>().text;
			// The name label takes the object's name as written, spaces included.
			Assert.Equal(new[] { "Bubbles", "12", "Hat Of Joy" }, new[] { text("Row/Key"), text("Row/Value"), text("Hat Of Joy") });
		}
		finally
		{
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(nested.m_Prefab);
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void ArrowClicksStepTheirSwitchByWhichArrowRectWasHit()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<MenuHandler>();
		GameObject o = Child(prefab, "Switch");
		o.AddComponent<RectTransform>();
		SwitchSelector sw = o.AddComponent<SwitchSelector>();
		sw.m_selectedText = o.AddComponent<Text>();
		sw.m_LeftBaseImage = Child(o, "LB").AddComponent<Image>();
		sw.m_LeftFocusImage = Child(o, "LF").AddComponent<Image>();
		sw.m_RightBaseImage = Child(o, "RB").AddComponent<Image>();
		sw.m_RightFocusImage = Child(o, "RF").AddComponent<Image>();
		// Three options, starting at "Low", so two right steps reach "High" and one left step
		// returns to "Mid".
		sw.Options = new[] { "Low", "Mid", "High" };
		foreach (string side in new[] { "Left", "Right" })
		{
			GameObject arrow = Child(o, side);
			RectTransform rect = arrow.AddComponent<RectTransform>();
			rect.sizeDelta = new Vector2(20f, 20f);
			// The arrows are 20 by 20 at x -100 and x +100, so their rects cover -110 to -90 and
			// 90 to 110 around the switch.
			rect.localPosition = new Vector3(side == "Left" ? -100f : 100f, 0f, 0f);
			arrow.AddComponent<SwitchSelectorArrow>();
		}
		sw.m_buttonLeft = (RectTransform)o.transform.Find("Left");
		sw.m_buttonRight = (RectTransform)o.transform.Find("Right");
		MenuHandler menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		try
		{
			sw = menu.GetComponentInChildren<SwitchSelector>();
			// One frame passes before any clicks, letting the opened switch initialise.
			GameFixture.Frames(1);
			// Builds a pointer event at the switch's position plus x. The arrow steps only if that
			// point falls inside the left or right arrow rect, whichever arrow receives the click.
			System.Action<string, float> click = (side, x) => sw.transform.Find(side).GetComponent<SwitchSelectorArrow>()
				.OnPointerClick(new PointerEventData(EventSystem.current) { position = new Vector2(sw.transform.position.x + x, sw.transform.position.y) });
			click("Right", 100f);
			// An offset of 105 is still inside the right rect, so this second click also steps,
			// giving index 2.
			click("Right", 105f);
			Assert.Equal("High", sw.m_selectedText.text);
			click("Left", -100f);
			Assert.Equal("Mid", sw.m_selectedText.text);
			// A click outside both arrow rects changes nothing.
			click("Left", 0f);
			// Index 1 is "Mid", unchanged by the click at offset 0, which hits neither rect.
			Assert.Equal(1, sw.CurrentlySelectedIndex);
		}
		finally
		{
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(prefab);
		}
	}
}
