global using static GameFixture;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Discord;
using Discord.DInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One booted game for the whole test run, built as the host builds it but behind the launcher
/// check: without UPlayIntegration (and GameLocaliser, which asks the launcher), with the
/// launcher's systems added but never started (UbiservicesSystem initialised, as the launcher's
/// extension does whatever the launcher answers). Tests never call EngineLoop.Reset.
/// </summary>
public static class GameFixture
{
	public static GameDefBootLoader Loader { get; private set; }
	public static readonly string[] LevelNames = { "Level0", "Level1", "Level2", "Level3", "Bonus" };
	/// <summary>What the launch jobs left once boot came to rest (later tests change the world).</summary>
	public static string BootMenu { get; private set; }
	public static string BootLevel { get; private set; }
	public static bool BootPaused { get; private set; }

	public static void Boot()
	{
		if (Loader != null)
			return;
		StartServer();
		NetHandler.RootAddress = ServerAddress;
		Loader = Program.BuildBoot(false);
		// Authoring PlayStateMk2's launch jobs need right after boot: the level names (empty
		// level scenes), the view and camera prefabs of the play instance, the press-start menu.
		GameObject pressStart = Program.Prefab("PressStartMenu");
		pressStart.AddComponent<MenuHandler>();
		GameObject view = Program.Prefab("View");
		view.AddComponent<Camera>();
		view.AddComponent<GameView>();
		GameObject overview = Program.Prefab("OverviewCamera");
		overview.AddComponent<LevelOverviewCamera>();
		GameObject play = Program.Prefab("PlayCamera");
		play.AddComponent<CameraMonoBehaviour>();
		EngineLoop.RegisterScene("GameDefinition", () =>
		{
			Program.BuildGameDefinition();
			BubblesGame game = Object.FindObjectOfType<BubblesGame>();
			game.m_LevelNames = LevelNames;
			game.m_ViewPrefab = view;
			game.m_OverviewCameraController = overview;
			game.m_PlayCameraController = play;
			Object.FindObjectOfType<PlayStateMk2>().m_PressStartMainMenuScreenPrefab = pressStart;
		});
		foreach (string level in LevelNames)
			EngineLoop.RegisterScene(level, () => new GameObject(level));
		Loader.AddSystem<UPlay>();
		Loader.AddSystem<UbiservicesSystem>();
		Loader.AddSystem<DNA>();
		Loader.AddSystem<ClubActions>();
		Loader.AddSystem<ClubRewards>();
		// As UPlayIntegration.PreBoot does after the launcher's answer, whatever it is.
		UbiservicesSystem.Instance.Init("00000000-0000-0000-0000-000000000000", UPlay.Instance.GetLanguageCode());
		Run(() => BootLoader.Booted);
		Assert.True(BootLoader.Booted);
		// The launch jobs load the first level and rest at the press-start menu.
		Run(() => Singleton<MenuManager>.Instance.GetComponentInChildren<MenuHandler>() != null
			&& !ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
		MenuHandler menu = Singleton<MenuManager>.Instance.GetComponentInChildren<MenuHandler>();
		BootMenu = menu != null ? menu.name : null;
		BootLevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		BootPaused = PauseManager.IsGamePaused;
	}

	/// <summary>The tests' HTTP server on 127.0.0.1 (a free port), NetHandler.RootAddress from boot on.</summary>
	public static string ServerAddress { get; private set; }
	/// <summary>What reached the server, each "path?query\nbody" (Latin-1); it answers a quoted nonce, or 500 on a path with "fail" in it.</summary>
	public static readonly ConcurrentQueue<string> Served = new ConcurrentQueue<string>();

	static void StartServer()
	{
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		ServerAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(ServerAddress + "/");
		listener.Start();
		System.Threading.Tasks.Task.Run(async () =>
		{
			while (true)
			{
				HttpListenerContext c = await listener.GetContextAsync();
				Served.Enqueue(c.Request.Url.PathAndQuery + "\n" + new System.IO.StreamReader(c.Request.InputStream, System.Text.Encoding.Latin1).ReadToEnd());
				c.Response.StatusCode = c.Request.Url.AbsolutePath.Contains("fail") ? 500 : 200;
				c.Response.OutputStream.Write(System.Text.Encoding.ASCII.GetBytes("\"nonce42\""));
				c.Response.Close();
			}
		});
	}

	/// <summary>Steps frames until the condition holds, at most the given count.</summary>
	public static bool Run(System.Func<bool> until, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames && !until(); ++i)
			EngineLoop.Step();
		return until();
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; ++i)
			EngineLoop.Step();
	}

	// Helpers the test files share (imported everywhere by the global using above).

	/// <summary>Joins as a new device does: press, 2 frames, release, 2 frames, with the game scene's ExtrasManager (which preferences reach on join).</summary>
	public static void Join(System.Action press, System.Action release)
	{
		Boot();
		GameObject extras = ExtrasManager.Exists ? null : new GameObject("Extras");
		if (extras != null)
			extras.AddComponent<ExtrasManager>();
		bool check = InputSystem.Instance.m_CheckForNewDevice;
		InputSystem.Instance.m_CheckForNewDevice = true;
		press();
		Frames(2);
		release();
		Frames(2);
		InputSystem.Instance.m_CheckForNewDevice = check;
		if (extras != null)
			Object.DestroyImmediate(extras);
	}

	/// <summary>Presses start on pad two as the press-start menu joins it (player 0 if nobody is in) and returns player 0.</summary>
	public static PlayerSession PadPlayer()
	{
		GamePadState start = new GamePadState { IsConnected = true };
		start.Buttons.Start = ButtonState.Pressed;
		Join(() => GamePad.SetState(PlayerIndex.Two, start), () => GamePad.SetState(PlayerIndex.Two, new GamePadState { IsConnected = true }));
		return PlayerSessionManager.GetPlayer(0);
	}

	/// <summary>Presses space on the keyboard to join (player 0 if nobody is in) and returns player 0.</summary>
	public static PlayerSession KeyPlayer()
	{
		Join(() => Input.SetKey(KeyCode.Space, true), () => Input.SetKey(KeyCode.Space, false));
		return PlayerSessionManager.GetPlayer(0);
	}

	/// <summary>Player 0, joined by keyboard when no player is in the shared world yet.</summary>
	public static PlayerSession AnyPlayer()
	{
		if (!PlayerSessionManager.AnyPlayers)
			KeyPlayer();
		Assert.True(PlayerSessionManager.AnyPlayers);
		return PlayerSessionManager.GetPlayer(0);
	}

	/// <summary>A new object of that name under the parent (local transform kept).</summary>
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject o = new GameObject(name);
		o.transform.SetParent(parent.transform, false);
		return o;
	}

	/// <summary>A new component of type T on a new child of that name.</summary>
	public static T Under<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	/// <summary>An inactive avatar rig for player 0 (joined on pad two) in a bubble world of its own:
	/// eye (body, sphere, eye visuals if asked) at (0, 1, 0), camera focus and attractor set (eye
	/// height 1), over a terrain slab with its top at y = 0 if asked. The caller adds the input map.</summary>
	public static Avatar AvatarRig(string name, out GameObject world, bool ground, bool gravity, bool visuals)
	{
		PadPlayer();
		world = new GameObject(name + "World");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		if (ground)
		{
			BoxCollider slab = Under<BoxCollider>(world, "Ground");
			slab.size = new Vector3(100f, 1f, 100f);
			slab.transform.position = new Vector3(0f, -0.5f, 0f);
			slab.gameObject.layer = LayerMask.NameToLayer("Terrain");
		}
		GameObject root = new GameObject(name + "Rig");
		root.SetActive(false);
		root.transform.SetParent(world.transform, false);
		GameObject eye = new GameObject("Eye");
		eye.transform.SetParent(root.transform, false);
		eye.transform.position = new Vector3(0f, 1f, 0f);
		eye.AddComponent<SphereCollider>().radius = 0.5f;
		eye.AddComponent<Rigidbody>().useGravity = gravity;
		if (visuals)
			Under<LODGroup>(eye, "Visuals");
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.m_Eye = eye;
		Under<CameraFocus>(root, "Focus");
		Under<AttractorSet>(root, "Set").m_EyeHeight = 1f;
		return avatar;
	}

	/// <summary>A menu prefab of that name with a T handler and a child Button per name.</summary>
	public static GameObject MenuPrefabNamed<T>(string prefab, params string[] buttons) where T : MenuHandler
	{
		GameObject o = Program.Prefab(prefab);
		o.AddComponent<T>();
		foreach (string b in buttons)
			Child(o, b).AddComponent<Button>();
		return o;
	}

	/// <summary>Clicks the Button found at that path under the root.</summary>
	public static void Click(Component root, string button)
	{
		root.transform.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	/// <summary>Steps until a T is under the menu manager and no overlay covers the screen; returns it.</summary>
	public static T Open<T>() where T : Component
	{
		T found = null;
		Assert.True(Run(() => (found = Singleton<MenuManager>.Instance.GetComponentInChildren<T>()) != null
			&& !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		return found;
	}

	/// <summary>Steps until the menu is destroyed and no overlay covers the screen.</summary>
	public static void Closed(Object menu)
	{
		Assert.True(Run(() => menu == null && !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
	}

	/// <summary>Steps until no overlay covers the screen.</summary>
	public static void Uncovered()
	{
		Assert.True(Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
	}

	/// <summary>An event receiver that records the events it gets.</summary>
	public class Receiver : EventReceiverMonoBehaviour
	{
		public List<string> Events = new List<string>();
		public override void OnEvent(string ev) { Events.Add(ev); }
	}

	/// <summary>DestroyImmediate on each object.</summary>
	public static void Destroy(params Object[] objs)
	{
		foreach (Object o in objs)
			Object.DestroyImmediate(o);
	}

	/// <summary>DestroyImmediate on each non-null object, or on a component's game object.</summary>
	public static void Kill(params Object[] objs)
	{
		foreach (Object o in objs)
			if (o != null)
				Object.DestroyImmediate(o is Component c ? c.gameObject : o);
	}

	/// <summary>Whether the points are closer than tol.</summary>
	public static bool Near(Vector3 a, Vector3 b, float tol = 0.01f) { return (a - b).magnitude < tol; }

	/// <summary>The object's collider.</summary>
	public static Collider Col(GameObject go) { return go.GetComponent<Collider>(); }

	/// <summary>A new object (after boot) at that world position, under the parent if given.</summary>
	public static GameObject Obj(string name, Vector3 at, Transform parent = null)
	{
		Boot();
		GameObject obj = new GameObject(name);
		if (parent != null)
			obj.transform.SetParent(parent, false);
		obj.transform.position = at;
		return obj;
	}

	/// <summary>A new object (after boot), active or not, tagged, under the parent, with a sphere collider of that radius if positive.</summary>
	public static GameObject Obj(string name, float radius = 0f, bool trigger = true, string tag = null, GameObject parent = null, bool active = true)
	{
		Boot();
		GameObject go = new GameObject(name);
		go.SetActive(active);
		if (tag != null)
			go.tag = tag;
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		if (radius > 0f)
		{
			SphereCollider col = go.AddComponent<SphereCollider>();
			col.radius = radius;
			col.isTrigger = trigger;
		}
		return go;
	}

	/// <summary>An input map view of that name and channel type with one source set up by init.</summary>
	public static InputMapDefinition.ViewDefinition View(string name, ChannelType type, System.Action<InputChannelSource> init)
	{
		InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = name };
		view.m_ChannelX.m_ChannelType = type;
		InputChannelSource source = new InputChannelSource();
		init(source);
		view.m_ChannelX.AddSource(source);
		return view;
	}

	/// <summary>A child at that local position rendering a one-triangle mesh with the material.</summary>
	public static GameObject MeshChild(GameObject parent, Material material, Vector3 position, string name = "Part")
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = position;
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
		mesh.triangles = new[] { 0, 1, 2 };
		child.AddComponent<MeshFilter>().sharedMesh = mesh;
		child.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
		return child;
	}
}
