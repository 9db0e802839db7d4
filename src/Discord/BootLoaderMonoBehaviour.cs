// Base of the boot loaders: creates the framework's systems under the boot object and runs the boot
// extensions found on it (AddSystems, then PreBoot, then Boot).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Discord
{
	public class BootLoaderMonoBehaviour : ExtendedMonoBehaviour
	{
		private List<string> m_QuickBootScenes = new List<string>();
		private BootExtension[] m_Extensions = new BootExtension[0];

		/// <summary>
		/// Every "-quickBoot <scene>" pair on the command line names a scene to boot straight into.
		/// </summary>
		protected void BuildQuickBootList()
		{
			m_QuickBootScenes.Clear();
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 0; i + 1 < args.Length; ++i)
			{
				if (args[i] == "-quickBoot")
				{
					m_QuickBootScenes.Add(args[++i]);
				}
			}
		}

		/// <summary>
		/// Keeps the boot object and the systems under it through later single-scene loads.
		/// Returns whether boot must wait a frame for a separate loader (never here).
		/// </summary>
		protected bool IsolateBootLoader()
		{
			DontDestroyOnLoad(gameObject);
			return false;
		}

		/// <summary>
		/// Creates the systems src never creates itself, readies the ones that need it, then lets
		/// each extension add its own.
		/// </summary>
		protected void CreateCriticalSystems()
		{
			AddSystem<ThreadHandler>().StartWorkers(0);
			AddSystem<EventManager>();
			AddSystem<Localisation>();
			AddSystem<InputSystem>().Init();
			AddSystem<ScreenOverlayManager>().Init();
			AddSystem<PlayerSessionManager>();
			AddSystem<MenuManager>();
			AddSystem<SceneLoader>();
			AddSystem<LaunchController>().Init(m_QuickBootScenes);
			AddSystem<GameViewManager>();
			AddSystem<SoundEngine>();
			AddSystem<AKTempSourceManager>();
			AddSystem<NetHandler>();
			AddSystem<Tracking>();
			AddSystem<TrackingAccumulator>();
			FrameRateSentinel.CheckSentinelExists(this);

			m_Extensions = GetComponentsInChildren<BootExtension>(true);
			foreach (BootExtension extension in m_Extensions)
			{
				extension.AddSystems(this);
			}
		}

		protected void PreBootAllExtensions()
		{
			foreach (BootExtension extension in m_Extensions)
			{
				extension.PreBoot();
			}
		}

		protected void BootAllExtensions()
		{
			foreach (BootExtension extension in m_Extensions)
			{
				extension.Boot();
			}
		}

		/// <summary>
		/// Keeps the scene's objects alive when a later scene loads in single mode.
		/// </summary>
		protected void ProtectSceneFromLoad(Scene scene)
		{
			foreach (GameObject root in scene.GetRootGameObjects())
			{
				DontDestroyOnLoad(root);
			}
		}

		/// <summary>
		/// Shows the splash prefab of that name from Resources until it removes or hides itself;
		/// without one there is nothing to show.
		/// </summary>
		protected IEnumerator SplashVideo(string name)
		{
			GameObject prefab = Resources.Load(name) as GameObject;
			if (prefab != null)
			{
				GameObject splash = Instantiate(prefab) as GameObject;
				while (splash != null && splash.activeSelf)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// Editor helper: a camera that shows black until the game's own cameras exist.
		/// </summary>
		protected void CreateNullCameraIfMissing()
		{
			GameObject nullCamera = CheckForOrAddChild(gameObject, "NullCamera");
			CheckForOrAddComponent<Camera>(nullCamera, true);
			CheckForOrAddComponent<AutoDisableNullCamera>(nullCamera, true);
		}

		/// <summary>
		/// The T on a child of the boot object named after T (or name), created when missing.
		/// </summary>
		public T AddSimpleSystem<T>(string name = null) where T : Component
		{
			return CheckForOrAddComponent<T>(CheckForOrAddChild(gameObject, name ?? typeof(T).Name), true);
		}

		public T AddSystem<T>() where T : Component
		{
			return AddSimpleSystem<T>();
		}

		public T InstantiateSystemPrefab<T>(GameObject prefab) where T : Component
		{
			GameObject system = Instantiate(prefab) as GameObject;
			system.transform.SetParent(transform, false);
			return system.GetComponentInChildren<T>(true);
		}

		public static void QuitApplication()
		{
			Application.Quit();
		}
	}
}
