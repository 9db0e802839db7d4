// The start: does the engine's part and no more. It builds the boot scene's objects in code,
// registers the "GameDefinition" scene with the engine stand-in, then steps frames until
// Application.Quit. The log is printed by Debug.Log as it comes. Each line typed on standard
// input goes to the console (Discord.Console.Execute) before the next frame.

using Discord;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		BuildBoot(true);
		var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
		new System.Threading.Thread(() =>
		{
			string line;
			while ((line = System.Console.ReadLine()) != null)
				lines.Enqueue(line);
		}) { IsBackground = true }.Start();
		int frames = EngineLoop.RunUntilQuit(100000, () =>
		{
			while (lines.TryDequeue(out string typed))
				Discord.Console.Execute(typed);
		});
		System.Console.WriteLine("host: " + (EngineLoop.QuitRequested ? "quit" : "stopped") + " after " + frames + " frames");
		// The engine tears the objects down on quit, so their OnDisable stops the worker threads.
		EngineLoop.Reset();
		return 0;
	}

	/// <summary>
	/// The boot scene: a GameDefBootLoader with every boot extension of src beside it. Tests build
	/// it without the launcher's extension and GameLocaliser, which asks the launcher.
	/// </summary>
	public static GameDefBootLoader BuildBoot(bool withLauncher)
	{
		EngineLoop.RegisterScene("GameDefinition", BuildGameDefinition);
		GameObject boot = new GameObject("BootLoader");
		boot.SetActive(false);
		GameDefBootLoader loader = boot.AddComponent<GameDefBootLoader>();
		loader.m_GameDefinitionScene = "GameDefinition";
		loader.m_EventSystemPrefab = Prefab("EventSystem");
		loader.m_EventSystemPrefab.AddComponent<UnityEngine.EventSystems.EventSystem>();
		if (withLauncher)
			boot.AddComponent<UPlayIntegration>();
		boot.AddComponent<MusicSyncBootExtension>();
		GameObject fonts = Prefab("FontLocaliser");
		fonts.AddComponent<FontLocaliser>().m_Mappings.Add(new FontLocaliser.FontLanguage { m_LanguageName = "English" });
		boot.AddComponent<FontLocaliserIntegration>().m_Prefab = fonts;
		if (withLauncher)
			boot.AddComponent<GameLocaliser>();
		boot.AddComponent<DebugBootExtension>();
		boot.SetActive(true);
		return loader;
	}

	/// <summary>
	/// A prefab: an object kept inactive under a hidden holder, so that copies of it come out
	/// active as the prefab itself is.
	/// </summary>
	public static GameObject Prefab(string name)
	{
		if (s_Prefabs == null)
		{
			s_Prefabs = new GameObject("Prefabs");
			s_Prefabs.SetActive(false);
			Object.DontDestroyOnLoad(s_Prefabs);
		}
		GameObject prefab = new GameObject(name);
		prefab.transform.SetParent(s_Prefabs.transform, false);
		return prefab;
	}
	private static GameObject s_Prefabs;

	/// <summary>
	/// The "GameDefinition" scene: BubblesGame and, under it, a GameFlowController holding the
	/// PlayStateMk2 game state.
	/// </summary>
	public static void BuildGameDefinition()
	{
		GameObject game = new GameObject("GameDefinition");
		game.AddComponent<BubblesGame>();
		GameObject flow = new GameObject("GameFlowController");
		flow.transform.SetParent(game.transform, false);
		flow.AddComponent<GameFlowController>();
		GameObject play = new GameObject("PlayStateMk2");
		play.transform.SetParent(flow.transform, false);
		play.AddComponent<PlayStateMk2>().m_Sections.Add("start");
	}
}
