// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes built by registered builders, loaded on the next frame).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	internal sealed class SceneData
	{
		internal string m_Name;
		internal bool m_Loaded;
		internal readonly List<GameObject> m_Roots = new List<GameObject>();

		internal SceneData(string name, bool loaded)
		{
			m_Name = name;
			m_Loaded = loaded;
		}
	}

	public struct Scene
	{
		internal SceneData m_Data;

		internal Scene(SceneData data) { m_Data = data; }

		public string name { get { return m_Data == null ? null : m_Data.m_Name; } }
		public bool isLoaded { get { return m_Data != null && m_Data.m_Loaded; } }
		public bool IsValid() { return m_Data != null && m_Data.m_Loaded; }

		public GameObject[] GetRootGameObjects()
		{
			if (!IsValid())
				throw new System.ArgumentException("The scene is invalid.");
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in m_Data.m_Roots)
				if (!go.m_Destroyed)
					roots.Add(go);
			return roots.ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
		public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
		public override int GetHashCode() { return m_Data == null ? 0 : m_Data.GetHashCode(); }
	}

	/// <summary>
	/// Scenes come from builders registered with EngineLoop.RegisterScene. LoadScene/LoadSceneAsync
	/// take effect at the start of the next frame (Awake/OnEnable of the new objects run once the
	/// builder returns); an unknown name logs an error and gives nothing. Single mode destroys the
	/// objects of the other scenes except those kept by DontDestroyOnLoad.
	/// </summary>
	public static class SceneManager
	{
		sealed class Pending
		{
			public string m_Name;
			public LoadSceneMode m_Mode;
			public bool m_Unload;
			public AsyncOperation m_Op;
		}

		const string c_FirstScene = "Untitled";

		static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static readonly List<Pending> s_Pending = new List<Pending>();
		static SceneData s_Active;
		static SceneData s_Loading;
		internal static SceneData s_DontDestroy;
		internal static SceneData s_Assets;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() { Clear(); }

		internal static void Clear()
		{
			s_Scenes.Clear();
			s_Pending.Clear();
			s_Active = new SceneData(c_FirstScene, true);
			s_Scenes.Add(s_Active);
			s_Loading = null;
			s_DontDestroy = new SceneData("DontDestroyOnLoad", true);
			s_Assets = new SceneData("", false);
			sceneLoaded = null;
		}

		/// <summary>Where a new root object goes: the scene being built, else the active one.</summary>
		internal static SceneData TargetScene { get { return s_Loading ?? s_Active; } }

		internal static void MoveRoot(GameObject go, SceneData scene)
		{
			if (go.m_Scene != null)
				go.m_Scene.m_Roots.Remove(go);
			SetScene(go, scene);
			scene.m_Roots.Add(go);
		}

		static void SetScene(GameObject go, SceneData scene)
		{
			go.m_Scene = scene;
			foreach (Transform c in go.m_Transform.m_Children)
				SetScene(c.m_GameObject, scene);
		}

		internal static IEnumerable<GameObject> AllRoots()
		{
			foreach (SceneData s in s_Scenes)
				foreach (GameObject go in s.m_Roots.ToArray())
					yield return go;
			foreach (GameObject go in s_DontDestroy.m_Roots.ToArray())
				yield return go;
		}

		/// <summary>Every object in the loaded scenes, depth first in sibling order.</summary>
		internal static IEnumerable<GameObject> AllObjects()
		{
			foreach (GameObject root in AllRoots())
			{
				List<GameObject> list = new List<GameObject>();
				Lifecycle.CollectSubtree(root, list, true);
				foreach (GameObject go in list)
					yield return go;
			}
		}

		public static int sceneCount { get { return s_Scenes.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index]); }
		public static Scene GetActiveScene() { return new Scene(s_Active); }

		/// <summary>
		/// Matches the name only; Unity's GetSceneByName also accepts a scene path.
		/// </summary>
		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData s in s_Scenes)
				if (s.m_Name == name)
					return new Scene(s);
			return new Scene();
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.IsValid() || !s_Scenes.Contains(scene.m_Data))
				return false;
			s_Active = scene.m_Data;
			return true;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }

		static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
		{
			System.Action build;
			if (!EngineLoop.TryGetBuilder(sceneName, out build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (EngineLoop.RegisterScene).");
				return null;
			}
			Pending p = new Pending();
			p.m_Name = sceneName;
			p.m_Mode = mode;
			p.m_Op = new AsyncOperation();
			s_Pending.Add(p);
			return p.m_Op;
		}

		/// <summary>Null if no loaded scene has that name.</summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (!GetSceneByName(sceneName).IsValid() || s_Scenes.Count == 1)
				return null;
			Pending p = new Pending();
			p.m_Name = sceneName;
			p.m_Unload = true;
			p.m_Op = new AsyncOperation();
			s_Pending.Add(p);
			return p.m_Op;
		}

		/// <summary>
		/// Every queued load or unload finishes inside this one call, so each isDone becomes true
		/// at once; Unity's asynchronous operations can span several frames and report progress
		/// first.
		/// </summary>
		internal static void ProcessPending()
		{
			while (s_Pending.Count > 0)
			{
				Pending p = s_Pending[0];
				s_Pending.RemoveAt(0);
				if (p.m_Unload)
					Unload(p.m_Name);
				else
					Load(p.m_Name, p.m_Mode);
				p.m_Op.isDone = true;
			}
		}

		static void DestroyScene(SceneData scene)
		{
			foreach (GameObject go in scene.m_Roots.ToArray())
				Object.DestroyImmediate(go);
			scene.m_Loaded = false;
			s_Scenes.Remove(scene);
		}

		static void Unload(string name)
		{
			SceneData scene = GetSceneByName(name).m_Data;
			if (scene == null || s_Scenes.Count == 1)
				return;
			DestroyScene(scene);
			if (s_Active == scene)
				s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
		}

		static void Load(string name, LoadSceneMode mode)
		{
			System.Action build;
			if (!EngineLoop.TryGetBuilder(name, out build))
				return;
			if (mode == LoadSceneMode.Single)
				foreach (SceneData s in s_Scenes.ToArray())
					DestroyScene(s);
			SceneData scene = new SceneData(name, true);
			s_Scenes.Add(scene);
			if (mode == LoadSceneMode.Single || s_Active == null)
				s_Active = scene;

			SceneData previous = s_Loading;
			s_Loading = scene;
			Lifecycle.Suspend();
			try
			{
				build();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_Loading = previous;
				Lifecycle.Resume();
			}
			if (sceneLoaded != null)
				sceneLoaded(new Scene(scene), mode);
		}
	}
}
