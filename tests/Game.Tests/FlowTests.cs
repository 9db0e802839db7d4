/*
 * Drives the game's flow end to end on a booted fixture, stepping frames until a state is reached.
 * AtRest defines the settled state after a job queue: the expected level is active, a new menu is
 * open, the game is unpaused and the overlay is gone. Several tests change global state, such as
 * Console output, player data, launch commands, listeners, the active scene and custom overlays,
 * and restore it before they finish.
 */
using Discord;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start, the boot's game flow, PlayStateMk2's job queue, the screen overlay, launch
/// commands and scene loading.
/// </summary>
public class FlowTests
{
	/// <summary>
	/// An empty component that serves only as the owner object for event and message listeners.
	/// </summary>
	class Probe : MonoBehaviour { }

	/// <summary>
	/// Returns the MenuHandler currently open under the MenuManager singleton, or null if there is
	/// none.
	/// </summary>
	static MenuHandler Menu()
	{
		return Singleton<MenuManager>.Instance.GetComponentInChildren<MenuHandler>();
	}

	// A job queue is at rest once its level is active, a new menu is open and the game shows.
	static bool AtRest(string level, MenuHandler oldMenu)
	{
		MenuHandler menu = Menu();
		// Comparing against the menu held before the jobs started means a menu still open from
		// earlier does not count as reaching rest.
		return menu != null && menu != oldMenu && SceneManager.GetActiveScene().name == level
			&& !PauseManager.IsGamePaused && !ScreenOverlayManager.Instance.IsScreenPartiallyCovered;
	}

	[Fact]
	public void StartPrintsTheLauncherRefusalAndQuits()
	{
		// The host is run as its own dotnet process so its start-up and quit can be seen from
		// outside.
		string host = System.IO.Path.Combine(System.AppContext.BaseDirectory, "host.dll");
		System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + host + "\"");
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
		{
			// Reading stdout asynchronously before waiting keeps a full output pipe from blocking
			// the child while it is waited on.
			System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
			bool exited = process.WaitForExit(60000);
			// After 60 seconds the process and its children are killed, and the next assert fails.
			if (!exited)
				process.Kill(true);
			Assert.True(exited);
			Assert.Equal(0, process.ExitCode);
			// The host must print the launcher result and then say it quit, with exit code 0.
			Assert.Contains("UPlay start: UPLAY_StartResult_ExitProcessRequired", output.Result);
			Assert.Contains("host: quit after", output.Result);
		}
	}

	[Fact]
	public void BootRunsTheLaunchJobsToThePressStartMenuOnTheFirstLevel()
	{
		GameFixture.Boot();
		Assert.True(Singleton<InputSystem>.Exists && Singleton<GameDefinition>.Exists && Singleton<FontLocaliser>.Exists);
		Assert.NotNull(GameFlow.Instance);
		// DebugSystem is expected under the fixture's loader object.
		Assert.Same(GameFixture.Loader.transform, DebugSystem.Instance.transform.parent);
		Assert.NotNull(PlayStateMk2.Instance);
		Assert.True(PlayStateMk2.Instance.enabled);
		// As boot left it, whatever tests ran since.
		Assert.Equal(GameFixture.LevelNames[0], GameFixture.BootLevel);
		Assert.Equal("PressStartMenu", GameFixture.BootMenu);
		Assert.False(GameFixture.BootPaused);
	}

	[Fact]
	public void CompletedGameGoesToTheBonusLevelAndAnIntroWithoutPrefabGoesOn()
	{
		GameFixture.Boot();
		PlayStateMk2 play = PlayStateMk2.Instance;
		MenuHandler menu = Menu();
		System.IO.TextWriter output = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		// Console output is captured so the save request's log line can be checked.
		System.Console.SetOut(log);
		play.ReturnMainMenuAfterCompleteGame();
		bool rest = GameFixture.Run(() => AtRest("Bonus", menu), 1200);
		// Output is restored before the assert so a failure does not leave Console redirected.
		System.Console.SetOut(output);
		Assert.True(rest);
		// Its save job reaches the game's save (which stops behind the launcher check).
		Assert.Contains("Save Game Requested", log.ToString());
		// The bonus level is recorded as level id 4, and the game is marked finished.
		Assert.Equal(4, BubblesGame.GetPlayerDataInt("LevelID"));
		Assert.True(BubblesGame.GetPlayerDataBool("FinishedGame"));

		// No intro prefab: the intro step calls back at once and the queue goes on to level 0.
		menu = Menu();
		// The jobs run in the order they are added, and selectLevel takes the level index as its
		// argument.
		play.AddJob("playGameIntro");
		play.AddJob("selectLevel", 0);
		play.AddJob("loadLevel");
		play.AddJob("showPressStartMenu");
		Assert.True(GameFixture.Run(() => AtRest(GameFixture.LevelNames[0], menu), 1200));
		Assert.Equal(0, BubblesGame.GetPlayerDataInt("LevelID"));
		// Player data is reset to a new, unfinished game so later tests start from the boot state.
		BubblesGame.SetPlayerDataValue("FinishedGame", false);
		BubblesGame.SetPlayerDataValue("FinishedAnyLevel", false);
		BubblesGame.SetPlayerDataValue("IsNewGame", true);
	}

	[Fact]
	public void LaunchCommandsRunInOrderAndCallBackACallerArrivingMidRun()
	{
		GameFixture.Boot();
		string log = string.Empty;
		// Clearing first keeps commands left by other tests out of this run.
		LaunchController.ClearLaunchCommands();
		LaunchController.AddLaunchCommand(new Discord.Launch.CallFunction(() => log += "a"));
		LaunchController.AddLaunchCommand(new Discord.Launch.CallFunction(() => log += "b"));
		// The first run executes a and b, then calls back with 1.
		LaunchController.ExecuteLaunchCommands(() => log += "1");
		EngineLoop.Step();
		// A caller arriving after one engine step is called back with 2 once the run ends.
		LaunchController.ExecuteLaunchCommands(() =>
		{
			log += "2";
			// A callback chains a further run.
			LaunchController.AddLaunchCommand(new Discord.Launch.CallFunction(() => log += "c"));
			LaunchController.ExecuteLaunchCommands(() => log += "3");
		});
		GameFixture.Frames(5);
		// The expected order traces as a, b, then callbacks 1 and 2, then c, then 3.
		Assert.Equal("ab12c3", log);
		LaunchController.ClearLaunchCommands();
	}

	[Fact]
	public void LoadLevelStateLoadsItsSceneUnderTheOverlayAndHandsOn()
	{
		GameFixture.Boot();
		// The scene is registered with a builder whose root object is checked after the load.
		EngineLoop.RegisterScene("FlowExtra", () => new GameObject("FlowExtraRoot"));
		Scene previous = SceneManager.GetActiveScene();
		GameObject go = new GameObject("LoadLevelState");
		LoadLevelState state = go.AddComponent<LoadLevelState>();
		state.m_SceneToLoad = "FlowExtra";
		state.enabled = true;
		// Enabling the state covers the screen at once, before the load begins.
		Assert.True(ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
		// Finish hands the flow on to the running PlayStateMk2, which disables this state.
		Assert.True(GameFixture.Run(() => !state.enabled));
		Assert.Equal("FlowExtra", SceneManager.GetActiveScene().name);
		Assert.NotNull(GameObject.Find("FlowExtraRoot"));
		Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		// The previous scene is made active again before FlowExtra is unloaded.
		SceneManager.SetActiveScene(previous);
		SceneManager.UnloadSceneAsync("FlowExtra");
		Object.DestroyImmediate(go);
		// One more engine step after cleanup lets the unload and destroy go through.
		EngineLoop.Step();
	}

	[Fact]
	public void OverlayFadesToSolidShowsTheCustomScreenAndUncoversOnRelease()
	{
		GameFixture.Boot();
		ScreenOverlayManager overlay = ScreenOverlayManager.Instance;
		FadeController fade = overlay.GetComponentInChildren<FadeController>();
		GameObject requester = new GameObject("Requester");
		GameObject screen = Program.Prefab("FlowCustomScreen");
		// The custom screen is registered before the request, so it is shown once the screen is
		// covered.
		ScreenOverlayManager.UseCustomOverlay(screen);
		ScreenOverlayManager.RequestOverlay(requester);
		// The fade has to reach 1 before the loading screen counts as fully visible.
		Assert.True(GameFixture.Run(() => overlay.IsScreenFullyCovered));
		Assert.Equal(1f, fade.Value);
		Assert.True(GameFixture.Run(() => overlay.IsLoadingScreenFullyVisible));
		// The custom screen is placed as the only child of the overlay's Custom node.
		Assert.Equal(1, overlay.transform.Find("Custom").childCount);
		ScreenOverlayManager.ReleaseOverlay(requester);
		ScreenOverlayManager.StopUsingCustomOverlay(screen);
		Assert.True(GameFixture.Run(() => !overlay.IsScreenPartiallyCovered));
		// After release the fade returns to 0 and the Custom node is removed.
		Assert.Equal(0f, fade.Value);
		Assert.Null(overlay.transform.Find("Custom"));
		Object.DestroyImmediate(requester);
		Object.DestroyImmediate(screen);
	}

	[Fact]
	public void FlowRelaysEventsAndMessagesToListenersUntilTheyStop()
	{
		GameFixture.Boot();
		// The Probe is the owner key, and StopListening removes every listener registered under
		// it.
		Probe owner = new GameObject("Listener").AddComponent<Probe>();
		Object got = null;
		string message = null;
		// With no listener registered, signalling reports false.
		Assert.False(GameFlow.SignalEvent("FlowTestEvent"));
		GameFlow.ListenForEvent("FlowTestEvent", owner, context => got = context);
		GameFlow.ListenForMessage("FlowTestMessage", owner, text => message = text);
		// The context passed with the event reaches the listener unchanged.
		Assert.True(GameFlow.SignalEvent("FlowTestEvent", owner));
		Assert.True(GameFlow.SignalMessage("FlowTestMessage", "hello"));
		Assert.Same(owner, got);
		Assert.Equal("hello", message);
		GameFlow.StopListening(owner);
		got = null;
		GameFlow.SignalEvent("FlowTestEvent", owner);
		Assert.Null(got);

		StringValueSet markers = new StringValueSet();
		markers.Add("FlowTestA");
		markers.Add("FlowTestB");
		GameFlow.AddProgressMarker("FlowTestA");
		// HasAllProgressMarkers is true only once every marker in the set has been added.
		Assert.False(GameFlow.HasAllProgressMarkers(markers));
		GameFlow.AddProgressMarker("FlowTestB");
		Assert.True(GameFlow.HasAllProgressMarkers(markers));
		GameFlow.RemoveProgressMarker("FlowTestA");
		GameFlow.RemoveProgressMarker("FlowTestB");
		Object.DestroyImmediate(owner.gameObject);
	}
}
