/*
 * Exercises menu screens and UI labels through the booted fixture. Prefabs carrying a MenuHandler
 * are built in code, then opened through MenuManager or by triggers. They are driven by frames,
 * clicks and hand-set input state, and checked by the objects they activate, the pause state and
 * whether they close. Input state is forced by reflection on the input objects' private fields, so
 * no device is needed. Tests that change player data or the game's pause-menu prefab save the old
 * values and restore them in a finally block.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's screens and labels: tutorial text, popups opened by triggers, prompts, intro cards,
/// level select, credits, pause on the pad, the end-of-round screen and the auto labels.
/// </summary>
public class ScreenTests
{
	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		// The prefab is named after its handler type.
		return MenuPrefabNamed<T>("Screen" + typeof(T).Name, buttons);
	}

	/// <summary>
	/// Sets a private instance field by name. The loop walks up the base types because GetField
	/// with NonPublic does not return private fields declared on a base class.
	/// </summary>
	static void SetField(object target, string name, object value)
	{
		System.Type t = target.GetType();
		System.Reflection.FieldInfo f = null;
		for (; f == null && t != null; t = t.BaseType)
			f = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		f.SetValue(target, value);
	}

	[Fact]
	public void TutorialLabelCountsTheFollowersStillNeeded()
	{
		GameFixture.Boot();
		GameObject unlock = new GameObject("Unlock");
		unlock.tag = "UnlockTrigger";
		unlock.SetActive(false);
		UnlockTransform target = unlock.AddComponent<UnlockTransform>();
		// Disabling the component stops Unity calling its Update while the counts are set by hand.
		// The label is expected to read 10 − 3 = 7 from them.
		target.enabled = false;
		unlock.SetActive(true);
		target.m_BubblesNeeded = 10;
		target.m_CurrentBubbles = 3;
		GameObject label = new GameObject("Tutorial");
		Text text = label.AddComponent<Text>();
		label.AddComponent<TutorialTrigger>();
		GameFixture.Frames(3);
		Assert.Equal("Find 7 more followers!", text.text);
		Destroy(label, unlock);
	}

	[Fact]
	public void TriggerOpensItsPopupUpToItsCountAndTheNamedEventClosesIt()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<PromptPopupHandler>();
		// The popup closes when this event name is signalled.
		prefab.GetComponent<PromptPopupHandler>().m_ClosingEvent = "ScreenTestsPopupDone";
		GameObject zone = new GameObject("PopupZone");
		Collider zoneCollider = zone.AddComponent<BoxCollider>();
		zoneCollider.isTrigger = true;
		OpenMenuOnTrigger trigger = zone.AddComponent<OpenMenuOnTrigger>();
		trigger.m_MessageToShow = prefab;
		GameObject player = new GameObject("ScreenPlayer");
		player.tag = "Player";
		Collider playerCollider = player.AddComponent<SphereCollider>();

		// After the player enters and leaves the zone, the popup is expected to be open.
		Physics.Touch(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Physics.Separate(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		PromptPopupHandler popup = Singleton<MenuManager>.Instance.GetComponentInChildren<PromptPopupHandler>();
		Assert.NotNull(popup);
		GameFlow.SignalEvent("ScreenTestsPopupDone");
		GameFixture.Frames(1);
		// The == comparison uses Unity's equality, which is true once the object is destroyed even
		// though the C# reference is still held. Assert.Null would not see that.
		Assert.True(popup == null);

		// One display only: a second touch opens nothing.
		Physics.Touch(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Physics.Separate(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Assert.Null(Singleton<MenuManager>.Instance.GetComponentInChildren<PromptPopupHandler>());
		Destroy(zone, player, prefab);
	}

	[Fact]
	public void IntroCardClosesAfterItsViewTimeAndFadeScreenOnItsEvent()
	{
		GameFixture.Boot();
		GameObject introPrefab = MenuPrefab<LevelIntroMenuHandler>();
		// With a 0.5 s view time, the card is still up after 20 frames and gone within 60 more.
		introPrefab.GetComponent<LevelIntroMenuHandler>().m_ViewTime = 0.5f;
		MenuHandler intro = MenuManager.OpenMenu(introPrefab, MenuOpenBehavior.addToNewLayer);
		GameFixture.Frames(20);
		Assert.True(intro != null && intro.gameObject.activeSelf);
		Assert.True(GameFixture.Run(() => intro == null, 60));

		GameObject fadePrefab = MenuPrefab<FadeScreenMenuHandler>();
		MenuHandler fade = MenuManager.OpenMenu(fadePrefab, MenuOpenBehavior.addToNewLayer);
		// The fade screen closes on the CloseMenuEvent message alone.
		fade.SendMessage("CloseMenuEvent");
		GameFixture.Frames(1);
		Assert.True(fade == null);
		Destroy(introPrefab, fadePrefab);
	}

	[Fact]
	public void ExitPromptHoldsThePauseUntilBackAndLevelSelectShowsTheUnlockedLevels()
	{
		GameFixture.Boot();
		GameObject promptPrefab = MenuPrefab<PromptMenuHandler>("Back", "Exit");
		MenuHandler prompt = MenuManager.OpenMenu(promptPrefab, MenuOpenBehavior.addToNewLayer);
		// Opening the prompt pauses the game, and its Back button lifts the pause.
		Assert.True(PauseManager.IsGamePaused);
		Click(prompt, "Back");
		Assert.True(prompt == null || !prompt.gameObject.activeSelf);
		Assert.False(PauseManager.IsGamePaused);

		string[] names = { "Naivety", "Excitement", "Desire", "Joy" };
		GameObject prefab = MenuPrefab<LevelSelectMenuHandler>(names);
		LevelSelectMenuHandler authored = prefab.GetComponent<LevelSelectMenuHandler>();
		authored.m_LevelButtons = new GameObject[4];
		authored.m_LevelRings = new GameObject[4];
		authored.m_Backgrounds = new GameObject[4];
		for (int i = 0; i < 4; ++i)
		{
			authored.m_LevelButtons[i] = prefab.transform.Find(names[i]).gameObject;
			authored.m_LevelRings[i] = Child(prefab, "Ring" + i);
			authored.m_Backgrounds[i] = Child(prefab, "Background" + i);
		}
		authored.m_BackButton = Child(prefab, "Back");
		authored.m_BackButton.AddComponent<Button>();
		authored.m_BackImage = Child(prefab, "BackImage");
		// The saved values are read before the test changes them and written back in finally.
		int max = BubblesGame.GetPlayerDataInt("MaxLevelID"), level = BubblesGame.GetPlayerDataInt("LevelID");
		// With both IDs at 1, levels 0 and 1 are open. Only level 1, the current one, shows its
		// ring and its background.
		BubblesGame.SetPlayerDataValue("MaxLevelID", 1);
		BubblesGame.SetPlayerDataValue("LevelID", 1);
		try
		{
			LevelSelectMenuHandler select = (LevelSelectMenuHandler)MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			System.Func<string, bool> on = n => select.transform.Find(n).gameObject.activeSelf;
			Assert.Equal(new[] { true, true, false, false }, System.Array.ConvertAll(names, n => on(n)));
			Assert.Equal(new[] { false, true, false }, new[] { on("Ring0"), on("Ring1"), on("Ring2") });
			Assert.True(on("Background1") && !on("Background0") && !on("BackImage"));
			// Selecting a level button moves the background to that level. Selecting Back hides
			// the level backgrounds and shows BackImage instead.
			EventSystem.current.SetSelectedGameObject(select.m_LevelButtons[0]);
			GameFixture.Frames(1);
			Assert.True(on("Background0") && !on("Background1"));
			EventSystem.current.SetSelectedGameObject(select.m_BackButton);
			GameFixture.Frames(1);
			Assert.True(on("BackImage") && !on("Background0"));
			Click(select, "Back");
			Assert.True(GameFixture.Run(() => select == null));
			Uncovered();
		}
		finally
		{
			BubblesGame.SetPlayerDataValue("MaxLevelID", max);
			BubblesGame.SetPlayerDataValue("LevelID", level);
			Destroy(promptPrefab, prefab);
		}
	}

	// An input map whose views nothing updates (unclaimed): the test sets their state.
	static InputMap Inputs(GameObject o, params (string name, ChannelType type)[] views)
	{
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		foreach (var v in views)
		{
			InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = v.name };
			// Only the X channel's type is set, which decides whether the view is read as an axis
			// or as a button.
			view.m_ChannelX.m_ChannelType = v.type;
			def.m_Views.Add(view);
		}
		InputMap map = o.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition> { def };
		return map;
	}

	static void Axis(InputMap map, string name, float value)
	{
		InputAxis axis = map.GetInput<InputAxis>(name);
		// Setting previous and current to the same value gives a steady axis with no change
		// between frames.
		SetField(axis, "m_PreviousValue", value);
		SetField(axis, "m_CurrentValue", value);
	}

	static void Button(InputMap map, string name, bool was, bool now)
	{
		InputButton button = map.GetInput<InputButton>(name);
		// was and now become the previous and current states. (false, true) reads as a press and
		// (true, false) as a release.
		SetField(button, "m_PreviousState", was);
		SetField(button, "m_CurrentState", now);
	}

	[Fact]
	public void CreditsSpeedFollowsTheAxisRewindsOnlyWhenAllowedAndSkipCloses()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<CreditsMenuHandler>();
		// The Animator and the input map are put on the prefab, so the opened copy carries both.
		prefab.AddComponent<Animator>();
		Inputs(prefab, ("Speed", ChannelType.Axis), ("Skip", ChannelType.Button));
		CreditsMenuHandler credits = (CreditsMenuHandler)MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		Animator anim = credits.GetComponent<Animator>();
		InputMap map = credits.GetComponent<InputMap>();
		Assert.True(PauseManager.IsGamePaused);
		List<float> speeds = new List<float>();
		// Each axis value is held for one frame and the animator's Speed is read after it. 0 gives
		// 1, 0.8 gives 2.4, and −0.8 gives 0 until EnableRewind, after which it gives −2.4.
		foreach (float axis in new[] { 0f, 0.8f, -0.8f })
		{
			Axis(map, "Speed", axis);
			GameFixture.Frames(1);
			speeds.Add(anim.GetFloat("Speed"));
		}
		credits.EnableRewind();
		GameFixture.Frames(1);
		speeds.Add(anim.GetFloat("Speed"));
		Assert.Equal(new[] { 1f, 2.4f, 0f, -2.4f }, speeds);

		// Cancel is refused while the axis is held; skip closes once it is let go.
		Assert.False(credits.OnMenuCancel());
		Axis(map, "Speed", 0f);
		// Skip is pressed for one frame and then released. The credits are then expected to close
		// and the pause to end.
		Button(map, "Skip", false, true);
		GameFixture.Frames(1);
		Button(map, "Skip", false, false);
		Assert.True(GameFixture.Run(() => credits == null));
		Assert.False(PauseManager.IsGamePaused);
		Uncovered();
		Destroy(prefab);
	}

	[Fact]
	public void PadReleaseAndFocusLossOpenThePauseMenuUnlessPauseIsBlocked()
	{
		GameFixture.Boot();
		GameObject pausePrefab = MenuPrefab<PromptMenuHandler>("Back");
		// The game's own pause-menu prefab is swapped for a test prompt and restored in finally.
		GameObject authored = BubblesGame.BubblesInstance.m_PauseMenuPrefab;
		BubblesGame.BubblesInstance.m_PauseMenuPrefab = pausePrefab;
		GameObject pad = new GameObject("Pad");
		pad.SetActive(false);
		InputMap map = Inputs(pad, ("PauseGame", ChannelType.Button));
		pad.AddComponent<ControllerPause>();
		pad.SetActive(true);
		System.Func<PromptMenuHandler> menu = () => Singleton<MenuManager>.Instance.GetComponentInChildren<PromptMenuHandler>();
		try
		{
			GameFixture.Frames(20);
			Assert.Null(menu());
			// A release of PauseGame (previous true, current false) is expected to open exactly
			// one pause menu.
			Button(map, "PauseGame", true, false);
			GameFixture.Frames(2);
			Assert.True(PauseManager.IsGamePaused);
			Assert.Single(Singleton<MenuManager>.Instance.GetComponentsInChildren<PromptMenuHandler>());
			Click(menu(), "Back");
			// PauseGame is set to idle before the next frame, so the same release is not read
			// again.
			Button(map, "PauseGame", false, false);
			GameFixture.Frames(1);
			Assert.Null(menu());

			// While the pad blocks the pause, losing focus opens nothing. Once it is unblocked,
			// the same message opens the menu.
			PauseManager.BlockGamePause(pad);
			pad.SendMessage("OnApplicationFocus", false);
			Assert.Null(menu());
			PauseManager.UnBlockGamePause(pad);
			pad.SendMessage("OnApplicationFocus", false);
			Assert.NotNull(menu());
			Click(menu(), "Back");
			Assert.False(PauseManager.IsGamePaused);
		}
		finally
		{
			BubblesGame.BubblesInstance.m_PauseMenuPrefab = authored;
			Destroy(pad, pausePrefab);
		}
	}

	[Fact]
	public void WinScreenShowsTheHighScorePromptAndTakesClicksOnlyAfterItsDelay()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<WinScreenHandler>("Quit");
		WinScreenHandler authored = prefab.GetComponent<WinScreenHandler>();
		authored.m_NewHighScorePrompt = Child(prefab, "New");
		authored.m_OldHighScorePrompt = Child(prefab, "Old");
		Child(prefab, "Anim").AddComponent<Animator>();
		// NewHighScore is true when the screen opens and is cleared right after, yet the
		// new-record prompt stays shown.
		BubblesGame.SetPlayerDataValue("NewHighScore", true);
		MenuHandler menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		Animator anim = menu.GetComponentInChildren<Animator>();
		BubblesGame.SetPlayerDataValue("NewHighScore", false);
		Assert.True(menu.transform.Find("New").gameObject.activeSelf);
		Assert.False(menu.transform.Find("Old").gameObject.activeSelf);
		// The animator starts disabled. A Quit click before it comes on is expected to leave the
		// screen uncovered, and the animator is expected to switch on within 60 frames.
		Assert.False(anim.enabled);
		Click(menu, "Quit");
		GameFixture.Frames(2);
		Assert.False(ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
		Assert.True(GameFixture.Run(() => anim.enabled, 60));

		// (Quit and Restart hand on to PlayStateMk2's queue, which at the boot's rest waits for a
		// start press: they are not clicked here.)
		MenuManager.CloseMenu(menu);
		Destroy(prefab);
	}

	[Fact]
	public void AutoLabelsShowTheMenuPlayersDataAndPendingDataWithoutOne()
	{
		GameFixture.Boot();
		PlayerSession player = new GameObject("ScreenSession").AddComponent<PlayerSession>();
		player.m_PlayerID = 6;
		// Init prepares Data for player 6, and the labels in the menu opened for this player read
		// from it.
		player.Init();
		player.Data.Set("ScreenScore", 12);
		player.Data.Set("ScreenFlag", true);
		player.Data.Set("ScreenName", "Ann");
		GameObject prefab = MenuPrefab<MenuHandler>();
		Child(prefab, "Value").AddComponent<Text>().gameObject.AddComponent<UIAutoValue>().m_SourceValue = "ScreenScore";
		Child(prefab, "Flag").AddComponent<Text>().gameObject.AddComponent<UIAutoValue>().m_SourceValue = "ScreenFlag";
		Child(prefab, "Pending").AddComponent<Text>().gameObject.AddComponent<UIPendingInt>().m_DataName = "ScreenScore";
		Child(prefab, "Name").AddComponent<Text>().gameObject.AddComponent<UIAutoString>().m_SourceValue = "ScreenName";
		MenuHandler menu = MenuManager.OpenPlayerMenu(prefab, player, MenuOpenBehavior.addToNewLayer);
		System.Func<string, string> text = n => menu.transform.Find(n).GetComponent<Text>().text;
		GameFixture.Frames(2);
		// The bool true shows as 1, and Pending starts at the current score.
		Assert.Equal(new[] { "12", "1", "12", "Ann" }, new[] { text("Value"), text("Flag"), text("Pending"), text("Name") });
		player.Data.Set("ScreenScore", 30);
		// The hand-written 7 is expected to be replaced by 1 after one frame. Both the value and
		// pending labels follow the score to 30.
		menu.transform.Find("Flag").GetComponent<Text>().text = "7";
		GameFixture.Frames(1);
		Assert.Equal(new[] { "30", "1", "30" }, new[] { text("Value"), text("Flag"), text("Pending") });
		MenuManager.CloseMenu(menu);

		// Outside any menu the string label reads the pending session data.
		PlayerSessionManager.SetPendingData("ScreenName", "Bob");
		GameObject loose = new GameObject("Loose");
		Text looseText = loose.AddComponent<Text>();
		loose.AddComponent<UIAutoString>().m_SourceValue = "ScreenName";
		GameFixture.Frames(2);
		Assert.Equal("Bob", looseText.text);
		Destroy(loose, player.gameObject, prefab);
	}
}
