/*
 * Tests for the settings, option and start screens. Each test builds a menu prefab in code, opens
 * it through MenuManager or a game-state component, and drives it with clicks, cancel signals and
 * waited frames. It then checks saved PlayerPrefs values, the pause state, the loaded scenes and
 * the screen overlay. Values a test changes (prefs, the sound-engine volume, launch commands) are
 * read first and written back in finally blocks, so later tests start from the same state.
 */
using System.Collections.Generic;
using System.Linq;
using Discord;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Option screens, game states that open menus or wait on scenes, start-screen states, banners
/// and small UI helpers.
/// </summary>
public class MenuScreenTests
{
	/// <summary>
	/// Builds a prefab of handler type T, with one child per given button name, under a name made
	/// of "MenuScreen" and the handler type's name.
	/// </summary>
	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		return MenuPrefabNamed<T>("MenuScreen" + typeof(T).Name, buttons);
	}

	/// <summary>
	/// Builds a SwitchSelector whose text sits on the same object and whose four arrow images are
	/// children LB, LF, RB and RF; the settings screens are given these switches.
	/// </summary>
	static SwitchSelector Switch(GameObject parent, string name)
	{
		GameObject o = Child(parent, name);
		SwitchSelector sw = o.AddComponent<SwitchSelector>();
		sw.m_selectedText = o.AddComponent<Text>();
		sw.m_LeftBaseImage = Child(o, "LB").AddComponent<Image>();
		sw.m_LeftFocusImage = Child(o, "LF").AddComponent<Image>();
		sw.m_RightBaseImage = Child(o, "RB").AddComponent<Image>();
		sw.m_RightFocusImage = Child(o, "RF").AddComponent<Image>();
		return sw;
	}

	/// <summary>
	/// Takes the "Apply" button child and gives it a "Label" Text; the test later finds it with
	/// GetComponentInChildren(true), where true includes the label while it is inactive.
	/// </summary>
	static GameObject ApplyButton(GameObject prefab)
	{
		GameObject apply = prefab.transform.Find("Apply").gameObject;
		Child(apply, "Label").AddComponent<Text>();
		return apply;
	}

	[Fact]
	public void OptionsHubOpensCameraSettingsWhoseApplySavesSensitivityAndBackUnpauses()
	{
		GameFixture.Boot();
		// The saved sensitivity is kept for the finally block and replaced with 1.0, so the screen
		// opens at a known switch index.
		float sensX = BubblesGame.GetPlayerPrefsFloat("cameraSensitivityX");
		BubblesGame.SetPlayerPrefsValue("cameraSensitivityX", 1.0f);
		GameObject camPrefab = MenuPrefab<CameraSettingsHandler>("Apply", "Back");
		CameraSettingsHandler authored = camPrefab.GetComponent<CameraSettingsHandler>();
		authored.m_InvertLook = Child(camPrefab, "Invert").AddComponent<Toggle>();
		authored.m_XSwitch = Switch(camPrefab, "X");
		authored.m_YSwitch = Switch(camPrefab, "Y");
		authored.m_ApplyButton = ApplyButton(camPrefab);
		authored.m_BackButton = camPrefab.transform.Find("Back").gameObject;
		// The hub's Camera button is wired to open the camera prefab built above.
		GameObject hubPrefab = MenuPrefab<OptionsNavMenuHandler>("Camera");
		OptionsNavMenuHandler hubAuthored = hubPrefab.GetComponent<OptionsNavMenuHandler>();
		hubAuthored.m_CameraSettingsPrefab = camPrefab;
		hubAuthored.m_CameraButton = hubPrefab.transform.Find("Camera").gameObject;
		try
		{
			MenuManager.OpenMenu(hubPrefab, MenuOpenBehavior.addToNewLayer);
			MenuHandler hub = Open<OptionsNavMenuHandler>();
			Assert.True(PauseManager.IsGamePaused);
			Click(hub, "Camera");
			CameraSettingsHandler settings = Open<CameraSettingsHandler>();
			// With 1.0 saved the X switch opens at index 4; moving it to index 9 and applying
			// saves 1.5, as the later assertion checks.
			Assert.Equal(4, settings.m_XSwitch.CurrentlySelectedIndex);
			GameObject label = settings.m_ApplyButton.GetComponentInChildren<Text>(true).gameObject;
			// The Apply label stays hidden while nothing has changed; it appears one frame after
			// the switch moves and hides again once Apply saves.
			Assert.False(label.activeSelf);
			settings.m_XSwitch.CurrentlySelectedIndex = 9;
			GameFixture.Frames(1);
			Assert.True(label.activeSelf);
			Click(settings, "Apply");
			Assert.Equal(1.5f, BubblesGame.GetPlayerPrefsFloat("cameraSensitivityX"), 3);
			Assert.False(label.activeSelf);

			// The first cancel closes only the settings screen, returns the selection to the hub's
			// Camera button and keeps the game paused; the second closes the hub and unpauses.
			MenuManager.Instance.SignalCancelEvent();
			Closed(settings);
			Assert.Same(hub.transform.Find("Camera").gameObject, EventSystem.current.currentSelectedGameObject);
			Assert.True(PauseManager.IsGamePaused);
			MenuManager.Instance.SignalCancelEvent();
			Closed(hub);
			Assert.False(PauseManager.IsGamePaused);
		}
		finally
		{
			BubblesGame.SetPlayerPrefsValue("cameraSensitivityX", sensX);
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(camPrefab);
			Object.DestroyImmediate(hubPrefab);
		}
	}

	static GameObject VideoPrefab()
	{
		GameObject prefab = MenuPrefab<VideoSettingsHandler>("Apply", "Back");
		VideoSettingsHandler authored = prefab.GetComponent<VideoSettingsHandler>();
		authored.m_Fullscreen = Child(prefab, "Full").AddComponent<Toggle>();
		authored.m_VSync = Child(prefab, "VSync").AddComponent<Toggle>();
		authored.m_QualitySwitch = Switch(prefab, "Quality");
		authored.m_ResolutionSwitch = Switch(prefab, "Resolution");
		authored.m_VolumeSwitch = Switch(prefab, "Volume");
		authored.m_ApplyButton = ApplyButton(prefab);
		authored.m_BackButton = prefab.transform.Find("Back").gameObject;
		return prefab;
	}

	[Fact]
	public void VideoSettingsShowTheSavedVolumeAndScreenSizeAndBackUnpauses()
	{
		GameFixture.Boot();
		float volume = BubblesGame.GetPlayerPrefsFloat("musicVolume");
		int resX = BubblesGame.GetPlayerPrefsInt("screenResX"), resY = BubblesGame.GetPlayerPrefsInt("screenResY");
		// TryGetValue records whether the volume parameter existed, so the finally block can
		// restore its old value or remove it altogether.
		bool hadVolume = AkSoundEngine.GlobalRTPCs.TryGetValue("UserControlVolume", out float rtpc);
		GameObject prefab = VideoPrefab();
		try
		{
			MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			VideoSettingsHandler video = Open<VideoSettingsHandler>();
			// The volume switch index is the saved volume times ten, rounded; for example 0.3
			// gives index 3.
			Assert.Equal(Mathf.RoundToInt(volume * 10f), video.m_VolumeSwitch.CurrentlySelectedIndex);
			Assert.Equal(Screen.width + " x " + Screen.height, video.m_ResolutionSwitch.m_selectedText.text);
			Click(video, "Back");
			Closed(video);
			Assert.False(PauseManager.IsGamePaused);
		}
		finally
		{
			// The open screen previews its volume on the sound engine every frame.
			if (hadVolume)
				AkSoundEngine.SetRTPCValue("UserControlVolume", rtpc);
			else
				AkSoundEngine.GlobalRTPCs.Remove("UserControlVolume");
			BubblesGame.SetPlayerPrefsValue("screenResX", resX);
			BubblesGame.SetPlayerPrefsValue("screenResY", resY);
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void MenuStateOpensTheMainMenuWhosePlayQueuesTheLevelAndLaunchStateLoadsIt()
	{
		GameFixture.Boot();
		// The registered factory creates a root object when the scene named "MenuScreenDemo"
		// loads, so finding that root shows the scene was loaded.
		EngineLoop.RegisterScene("MenuScreenDemo", () => new GameObject("MenuScreenDemoRoot"));
		GameObject prefab = MenuPrefab<MainMenuHandler>("Play");
		prefab.GetComponent<MainMenuHandler>().m_CurrentDemoLevel = "MenuScreenDemo";
		// All three states share one object, and each test step starts a state by enabling it.
		GameObject states = new GameObject("MenuScreenStates");
		OpenMenuState open = states.AddComponent<OpenMenuState>();
		open.m_MenuPrefab = prefab;
		open.m_OpenBehaviour = MenuOpenBehavior.addToNewLayer;
		LaunchHandlingState launch = states.AddComponent<LaunchHandlingState>();
		UnloadLevelState unload = states.AddComponent<UnloadLevelState>();
		unload.m_MenuPrefab = prefab;
		UnityEngine.SceneManagement.Scene previous = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		// Launch commands are cleared before and after, so a level queued here is not carried into
		// other tests.
		LaunchController.ClearLaunchCommands();
		try
		{
			open.enabled = true;
			MainMenuHandler menu = Open<MainMenuHandler>();
			Click(menu, "Play");
			// Pressing Play finishes the open state and destroys the menu; Unity's == reports a
			// destroyed object as null.
			Assert.True(GameFixture.Run(() => !open.enabled));
			Assert.True(menu == null);

			launch.enabled = true;
			// The launch state loads the level that Play queued, then finishes; the next check
			// waits for the overlay covering the load to be released.
			Assert.True(GameFixture.Run(() => !launch.enabled && GameObject.Find("MenuScreenDemoRoot") != null));
			Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));

			// Its twin, the unload state, also finishes once its menu ends.
			unload.enabled = true;
			Click(Open<MainMenuHandler>(), "Play");
			Assert.True(GameFixture.Run(() => !unload.enabled));
		}
		finally
		{
			LaunchController.ClearLaunchCommands();
			MenuManager.CloseAllMenus();
			Object.DestroyImmediate(states);
			Object.DestroyImmediate(prefab);
		}
	}

	[Fact]
	public void VideoStateLoadsItsSceneAddedAndUnloadsItOnceTheVideoEnds()
	{
		GameFixture.Boot();
		EngineLoop.RegisterScene("MenuScreenVideo", () => new GameObject("MenuScreenVideoRoot"));
		GameObject go = new GameObject("MenuScreenVideoState");
		VideoState state = go.AddComponent<VideoState>();
		state.m_SceneToLoad = "MenuScreenVideo";
		state.enabled = true;
		Assert.True(GameFixture.Run(() => GameObject.Find("MenuScreenVideoRoot") != null));
		// Five frames pass with the scene loaded to show the state keeps running until the end
		// event arrives.
		GameFixture.Frames(5);
		Assert.True(state.enabled);
		// The video scene's content signals its end (no video scene ships).
		GameFlow.SignalEvent("VideoEnded");
		// The end event both finishes the state and unloads the scene it loaded.
		Assert.True(GameFixture.Run(() => !state.enabled && GameObject.Find("MenuScreenVideoRoot") == null));
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void ExamplePressStartReleasesItsScreenAndFinishesOnceOnAJoin()
	{
		GameFixture.Boot();
		AnyPlayer();
		GameObject go = new GameObject("MenuScreenPressStart");
		// The object stays inactive while the prefab field and listeners are added, so their
		// start-up logic runs only once everything is set.
		go.SetActive(false);
		ExamplePressStartScreen state = go.AddComponent<ExamplePressStartScreen>();
		state.m_ScreenPrefab = Program.Prefab("MenuScreenStartCard");
		Receiver receiver = go.AddComponent<Receiver>();
		go.AddComponent<GameEventMonitor>();
		go.SetActive(true);
		GameFixture.Frames(1);
		// The join handler runs at once for the players already in.
		state.enabled = true;
		Assert.True(GameFixture.Run(() => !state.enabled));
		// Three further frames pass before the events are checked, so a second "PressedStart"
		// would have been recorded if one were sent.
		GameFixture.Frames(3);
		Assert.Equal(new[] { "PressedStart" }, receiver.Events);
		Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		Object.DestroyImmediate(state.m_ScreenPrefab);
		Object.DestroyImmediate(go);
	}
}
