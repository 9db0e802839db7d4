/*
 * Drives the menu stack through MenuManager using prefabs built in code. LogMenu and HidingSub
 * write clicks, cancels and sub-handler closes to one static log, which tests clear before
 * reading, and CountingSwitch counts how often the extras system shows or hides a model. Each
 * OpenMenu returns a separate handler built from the prefab, so tests read state from the returned
 * handler, not from the template. Every test ends by closing all menus and destroying what it
 * made, and checks layers, text, localisation, sub-handlers, the switch selector, pausing and
 * extras by their visible effects.
 */
using System.Collections.Generic;
using System.Linq;
using Discord;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	public class LogMenu : MenuHandler
	{
		/// <summary>
		/// Static, so it is shared by every menu instance and across tests; tests clear it before
		/// use.
		/// </summary>
		public static readonly List<string> Log = new List<string>();
		public override void OnMenuClick(string n) { Log.Add("click " + n); }
		public override bool OnMenuCancel() { Log.Add("cancel"); return true; }
		public override void OnSubHandlerDisabled(MenuSubHandler h) { Log.Add("sub off"); }
	}

	public class HidingSub : MenuSubHandler
	{
		public override void OnMenuClick(string n) { LogMenu.Log.Add("sub " + n); }
		/// <summary>
		/// Closing just deactivates the object, and the menu then logs sub off.
		/// </summary>
		protected override void OnCloseRequest() { gameObject.SetActive(false); }
	}

	public class CountingSwitch : ExtraSwitch
	{
		public int Shows, Hides;
		public override void Show(ExtraParams p) { ++Shows; }
		public override void Hide(ExtraParams p) { ++Hides; }
	}

	static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
	{
		GameObject o = new GameObject(name);
		// worldPositionStays is false, so the local position below is relative to the parent.
		o.transform.SetParent(parent.transform, false);
		o.transform.localPosition = new Vector3(x, y, 0f);
		return o;
	}

	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		// The prefab is named after the handler type.
		return MenuPrefabNamed<T>(typeof(T).Name, buttons);
	}

	static Text TextSetter(GameObject parent, string param, string text)
	{
		// The setter object is named by the parameter, with a Label child whose Text holds the
		// placeholder key until a value arrives.
		GameObject o = Child(parent, param);
		o.AddComponent<UITextSetter>().m_ParameterName = param;
		Text t = Child(o, "Label").AddComponent<Text>();
		t.text = text;
		return t;
	}

	[Fact]
	public void NewLayersHideLowerOnesAndClosingTheTopShowsOnlyTheOneBelow()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<LogMenu>();
		MenuHandler a = MenuManager.OpenMenu(prefab);
		MenuHandler b = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		MenuHandler c = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
		MenuHandler d = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToCurrentLayer);
		// Each new layer hides the layers below it, while d joins c's layer, so only c and d are
		// shown.
		Assert.Equal(new[] { false, false, true, true }, new[] { a.gameObject.activeSelf, b.gameObject.activeSelf, c.gameObject.activeSelf, d.gameObject.activeSelf });
		Assert.True(c.transform.rotation == Quaternion.identity);

		// Closing the top layer closes both c and d, and reveals b only, not a.
		MenuManager.CloseCurrrentLayer();
		Assert.True(b.gameObject.activeSelf);
		Assert.False(a.gameObject.activeSelf);
		Assert.False(c.gameObject.activeSelf || d.gameObject.activeSelf);

		MenuManager.CloseMenu(b);
		Assert.True(a.gameObject.activeSelf);
		// After a frame, every earlier handler compares equal to null, as Unity does for destroyed
		// objects: the closed menus are gone, and the default open also removed a.
		MenuManager.OpenMenu(prefab);
		GameFixture.Frames(1);
		Assert.True(a == null && b == null && c == null && d == null);

		// Replacing the current layer for one player hides only that player's menu there.
		PlayerSession one = new GameObject("MenuSession1").AddComponent<PlayerSession>();
		PlayerSession two = new GameObject("MenuSession2").AddComponent<PlayerSession>();
		one.m_PlayerID = 1;
		two.m_PlayerID = 2;
		a = MenuManager.OpenPlayerMenu(prefab, one);
		b = MenuManager.OpenPlayerMenu(prefab, two, MenuOpenBehavior.addToCurrentLayer);
		c = MenuManager.OpenPlayerMenu(prefab, one, MenuOpenBehavior.replaceCurrentLayer);
		Assert.Equal(new[] { false, true, true }, new[] { a.gameObject.activeSelf, b.gameObject.activeSelf, c.gameObject.activeSelf });
		MenuManager.CloseAllMenus();
		Object.DestroyImmediate(one.gameObject);
		Object.DestroyImmediate(two.gameObject);
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void ButtonsRouteClicksByNameAndTheManagerSignalsConfirmationAndCancel()
	{
		GameFixture.Boot();
		GameObject listener = new GameObject("MenuSignals");
		// Inactive while the handler, receiver and monitor are added, so all three start together.
		listener.SetActive(false);
		listener.AddComponent<MenuManagerHandler>();
		Receiver receiver = listener.AddComponent<Receiver>();
		listener.AddComponent<GameEventMonitor>();
		listener.SetActive(true);
		GameObject prefab = MenuPrefab<LogMenu>("Play", "Quit");
		LogMenu.Log.Clear();
		MenuHandler menu = MenuManager.OpenMenu(prefab);

		Click(menu, "Quit");
		Click(menu, "Play");
		MenuManager.Instance.SignalCancelEvent();
		// Clicks reach the handler by button name in the order made, followed by the cancel.
		Assert.Equal(new[] { "click Quit", "click Play", "cancel" }, LogMenu.Log);
		// Each click is signalled as a Confirmation, and the cancel as Cancel.
		Assert.Equal(new[] { "Confirmation", "Confirmation", "Cancel" }, receiver.Events);

		// While the screen is covered, clicks and cancels are dropped.
		ScreenOverlayManager.RequestOverlay(menu);
		GameFixture.Frames(1);
		Click(menu, "Play");
		MenuManager.Instance.SignalCancelEvent();
		// Still the three entries from before: the covered click and cancel added nothing.
		Assert.Equal(3, LogMenu.Log.Count);
		ScreenOverlayManager.ReleaseOverlay(menu);
		Uncovered();

		MenuManager.CloseAllMenus();
		Object.DestroyImmediate(listener);
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void TextParametersReachTheNamedSetterAndStayAfterLocalising()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<LogMenu>();
		// The keys stay in the labels until SetTextParameter replaces them.
		TextSetter(prefab, "Title", "TITLE_KEY");
		TextSetter(prefab, "Body", "BODY_KEY");
		MenuHandler menu = MenuManager.OpenMenu(prefab);

		menu.SetTextParameter("Title", "Hello");
		menu.SetTextParameter("Body", "World");
		// Toggling off and on runs the enable path again; the set texts must not revert to their
		// keys.
		menu.gameObject.SetActive(false);
		menu.gameObject.SetActive(true);
		Assert.Equal("Hello", menu.transform.Find("Title/Label").GetComponent<Text>().text);
		Assert.Equal("World", menu.transform.Find("Body/Label").GetComponent<Text>().text);

		MenuManager.CloseAllMenus();
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void MenusAreTranslatedAndTheirFontsSwappedForTheLanguage()
	{
		GameFixture.Boot();
		LocalisationSet set = Resources.Load<LocalisationSet>("Localisation/Default");
		// The string and the font mapping go into shared objects, which is why the finally block
		// removes the mapping and restores English.
		set.SetLocalisedString("MENU_PLAY", "Jouer", "French");
		Font authored = new Font(), french = new Font();
		// The mapping is named FRENCH while the language is set as French, and the test expects it
		// to apply.
		FontLocaliser.FontLanguage mapping = new FontLocaliser.FontLanguage { m_LanguageName = "FRENCH" };
		mapping.m_Items.Add(new FontLocaliser.FontLanguageItem { m_Original = authored, m_Replacement = french, m_Scale = 0.5f });
		FontLocaliser.Instance.m_Mappings.Add(mapping);
		GameObject prefab = MenuPrefab<LogMenu>();
		Text label = Child(prefab, "Label").AddComponent<Text>();
		label.text = "MENU_PLAY";
		label.font = authored;
		label.fontSize = 30;
		try
		{
			// An unknown language leaves English as the current one.
			Localisation.SetCurrentLanguage("Klingon");
			Assert.Equal("English", Localisation.GetCurrentLanguageName());
			Localisation.SetCurrentLanguage("French");
			Text shown = MenuManager.OpenMenu(prefab).GetComponentInChildren<Text>();
			Assert.Equal("Jouer", shown.text);
			Assert.Same(french, shown.font);
			// A scale of 0.5 on the authored size of 30 gives 15.
			Assert.Equal(15, shown.fontSize);
		}
		finally
		{
			Localisation.SetCurrentLanguage("English");
			FontLocaliser.Instance.m_Mappings.Remove(mapping);
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void SubHandlersReportToTheirMenuAndTakeClicksAgainAfterAFadedClose()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<LogMenu>();
		LogMenu.Log.Clear();
		MenuHandler menu = MenuManager.OpenMenu(prefab);
		GameObject subObject = new GameObject("Sub");
		subObject.AddComponent<RectTransform>();
		HidingSub sub = subObject.AddComponent<HidingSub>();
		Child(subObject, "Pick").AddComponent<Button>();

		menu.AddSubHandler(sub);
		// Adding the sub-handler hands it the menu as its Handler.
		Assert.Same(menu, sub.Handler);
		Click(sub, "Pick");
		bool called = false;
		// The callback runs once the fade-close finishes; by then OnCloseRequest has deactivated
		// the object.
		sub.FadeCloseMenuThenHandle(() => called = true);
		Assert.True(GameFixture.Run(() => called));
		Assert.False(subObject.activeSelf);
		Uncovered();
		subObject.SetActive(true);
		Click(sub, "Pick");
		// The close logs sub off between the two clicks, and once the object is reactivated,
		// clicks are handled again.
		Assert.Equal(new[] { "sub Pick", "sub off", "sub Pick" }, LogMenu.Log);

		MenuManager.CloseAllMenus();
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void SwitchSelectorChangesItsOptionSidewaysAndHandsUpDownToNavigation()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<LogMenu>();
		// Top sits 100 above the switch and Side 100 to its right, giving navigation a target
		// upward and sideways.
		Child(prefab, "Top", 0f, 100f).AddComponent<Button>();
		Child(prefab, "Side", 100f, 0f).AddComponent<Button>();
		GameObject switchObject = Child(prefab, "Switch");
		SwitchSelector sw = switchObject.AddComponent<SwitchSelector>();
		sw.m_selectedText = switchObject.AddComponent<Text>();
		sw.m_LeftBaseImage = Child(switchObject, "LB").AddComponent<Image>();
		sw.m_LeftFocusImage = Child(switchObject, "LF").AddComponent<Image>();
		sw.m_RightBaseImage = Child(switchObject, "RB").AddComponent<Image>();
		sw.m_RightFocusImage = Child(switchObject, "RF").AddComponent<Image>();
		sw.Options = new[] { "Low", "High" };
		// Configured on the template, then read back from the opened instance.
		sw = MenuManager.OpenMenu(prefab).GetComponentInChildren<SwitchSelector>();
		// One frame, so the opened menu is ready before the switch is selected.
		GameFixture.Frames(1);
		EventSystem.current.SetSelectedGameObject(sw.gameObject);

		sw.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
		Assert.Equal("High", sw.m_selectedText.text);
		// Right moves from Low to High, turns the right base image off, and keeps the switch
		// selected.
		Assert.False(sw.m_RightBaseImage.enabled);
		Assert.Same(sw.gameObject, EventSystem.current.currentSelectedGameObject);
		// Up is handed on to navigation, which moves the selection to Top.
		sw.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Up });
		Assert.Equal("Top", EventSystem.current.currentSelectedGameObject.name);

		MenuManager.CloseAllMenus();
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void PauseMenuHoldsGameAndMusicPausedUntilItClosesHoweverItCloses()
	{
		GameFixture.Boot();
		MusicSync music = new GameObject("Music").AddComponent<MusicSync>();
		GameObject prefab = MenuPrefab<PauseMenuHandler>();
		PauseMenuHandler authored = prefab.GetComponent<PauseMenuHandler>();
		authored.m_RestartOption = Child(prefab, "Restart");
		authored.m_LevelSelectOption = Child(prefab, "LevelSelect");
		// Cleared so the filter below sees only this test's events.
		AkSoundEngine.PostedEvents.Clear();

		MenuHandler pause = MenuManager.OpenMenu(prefab);
		// Opening the menu pauses the game and sets the time scale to 0.
		Assert.True(PauseManager.IsGamePaused && Time.timeScale == 0f);
		// A cancel within a quarter second of opening is ignored.
		MenuManager.Instance.SignalCancelEvent();
		Assert.True(pause.gameObject.activeSelf);
		// After 30 frames the cancel falls past the quarter second, so it closes the menu and
		// resumes.
		GameFixture.Frames(30);
		MenuManager.Instance.SignalCancelEvent();
		Assert.False(pause.gameObject.activeSelf);
		Assert.True(!PauseManager.IsGamePaused && Time.timeScale == 1f);

		// Restart closes every menu instead of cancelling.
		MenuManager.OpenMenu(prefab);
		MenuManager.CloseAllMenus();
		Assert.False(PauseManager.IsGamePaused);
		// One PauseAll and ResumeAll pair per open, in order, whether the menu closed by cancel or
		// by CloseAllMenus.
		Assert.Equal(new[] { "PauseAll", "ResumeAll", "PauseAll", "ResumeAll" },
			AkSoundEngine.PostedEvents.Select(e => e.Name).Where(n => n.EndsWith("All")));

		Object.DestroyImmediate(music.gameObject);
		Object.DestroyImmediate(prefab);
	}

	static CountingSwitch Switch(string name)
	{
		GameObject o = new GameObject(name + "Model");
		// Inactive while m_RegisterName is set, so the name is in place before the switch wakes.
		o.SetActive(false);
		CountingSwitch sw = o.AddComponent<CountingSwitch>();
		sw.m_RegisterName = name;
		o.SetActive(true);
		return sw;
	}

	static GameObject ExtrasManagerWith(string category, params string[] names)
	{
		GameObject manager = new GameObject("Extras");
		manager.AddComponent<ExtrasManager>();
		foreach (string name in names)
		{
			// Each extra's params live on a child, named after it, under the manager.
			ExtraParams p = Child(manager, name).AddComponent<ExtraParams>();
			p.m_RegName = name;
			p.m_Category = category;
		}
		return manager;
	}

	[Fact]
	public void ExtrasMenuTogglesChooseTheExtraShownInItsCategory()
	{
		GameFixture.Boot();
		GameObject manager = ExtrasManagerWith("Hats", "Hat1", "Hat2", "Hat3");
		// Hat1 is the chosen hat; Hat1 and Hat2 are owned, Hat3 is not.
		BubblesGame.SetPlayerPrefsValue("Hats", "Hat1");
		BubblesGame.AddPlayerStatus("Hat1");
		BubblesGame.AddPlayerStatus("Hat2");
		CountingSwitch hat1 = Switch("Hat1"), hat2 = Switch("Hat2");
		// Registering shows the chosen Hat1 once and hides Hat2 once.
		Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { hat1.Shows, hat1.Hides, hat2.Shows, hat2.Hides });

		GameObject prefab = MenuPrefab<ExtrasMenuHandler>();
		// Hat3's toggle, left off, keeps the category's choice.
		foreach (string hat in new[] { "Hat2", "Hat3" })
			Child(Child(prefab, hat), "Toggle").AddComponent<Toggle>();
		MenuHandler menu = MenuManager.OpenMenu(prefab);
		// The first toggle in the hierarchy is Hat2's, and it is off because Hat1 is chosen.
		Toggle toggle = menu.GetComponentInChildren<Toggle>();
		Assert.False(toggle.isOn);
		toggle.isOn = true;
		// Once the cancel has closed the menu, Hat2 is the saved choice, and Hat1 has been hidden
		// and Hat2 shown once more each.
		MenuManager.Instance.SignalCancelEvent();
		Assert.Equal("Hat2", BubblesGame.GetPlayerPrefsString("Hats"));
		Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { hat1.Shows, hat1.Hides, hat2.Shows, hat2.Hides });
		Assert.True(GameFixture.Run(() => menu == null));
		Uncovered();

		// A second model of the shown extra is shown with it, and hidden once with it.
		CountingSwitch hat2b = Switch("Hat2");
		BubblesGame.SetPlayerPrefsValue("Hats", "Hat1");
		ExtrasManager.ApplyExtras();
		// hat2b was shown on registering, because Hat2 was chosen then; applying Hat1 shows hat1
		// again and hides hat2b once.
		Assert.Equal(new[] { 2, 1, 1 }, new[] { hat1.Shows, hat2b.Shows, hat2b.Hides });

		// The manager is passed as its transform, so one Component loop destroys all four objects.
		foreach (Component c in new Component[] { hat1, hat2, hat2b, manager.transform })
			Object.DestroyImmediate(c.gameObject);
		Object.DestroyImmediate(prefab);
	}

	[Fact]
	public void ANewExtrasManagerGathersItsOwnParams()
	{
		GameFixture.Boot();
		foreach (string category in new[] { "Hats", "Capes" })
		{
			GameObject manager = ExtrasManagerWith(category, category + "1");
			// Each manager lists only its own category; the destroyed manager's category is not
			// kept.
			Assert.Equal(new[] { category }, ExtrasManager.Categories);
			Object.DestroyImmediate(manager);
		}
	}
}
