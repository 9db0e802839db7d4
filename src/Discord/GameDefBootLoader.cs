/*
 * Runs start-up as a coroutine: it quits when no definition scene name is set, and otherwise
 * signals boot start, creates critical systems, pre-boots extensions and stops to quit if an early
 * exit was requested. It then loads the definition scene additively, makes it active and requires
 * a GameDefinition singleton, quitting if any of these steps fails. Preferences, the local player
 * limit, the loading screen and the game flow are set up from that definition, and splash videos
 * play unless quick boot is on. Only then is boot marked complete, the event system created,
 * extensions booted and the flow started.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Discord
{
    [AddComponentMenu("Discord/Framework/GameDefBootloader")]
    public class GameDefBootLoader : BootLoader
    {
        public string m_GameDefinitionScene = null;
        public GameObject m_EventSystemPrefab;
        public bool m_ValdemexSplash = true;
        public bool m_ReflectionsSplash = true;
        public bool m_EpilepsySplash = true;

        private PlayerData m_GlobalPreferences = null;
        private Scene m_DefinitionScene;

        private void Start()
        {
            if (string.IsNullOrEmpty(m_GameDefinitionScene))
            {
                BootLoader.QuitApplication();
            }
            else
            {
                StartCoroutine(HandleBoot());
            }
        }

        private IEnumerator HandleBoot()
        {
            BuildQuickBootList();

            if (IsolateBootLoader())
            {
                yield return null;
            }

            SignalBootStarted();

            CreateCriticalSystems();
            PreBootAllExtensions();

            if (BootLoader.EarlyExitRequested)
            {
                // Waits one frame between polls until every blocker has finished, then quits
                // without loading the definition scene.
                while (!BootLoader.HandleEarlyExit())
                {
                    yield return null;
                }
                BootLoader.QuitApplication();
                yield break;
            }

            SceneManager.LoadScene(m_GameDefinitionScene, LoadSceneMode.Additive);
            // A scene loaded with LoadScene finishes loading on the next frame, so it is looked up
            // by name only after this yield.
            yield return null;

            m_DefinitionScene = SceneManager.GetSceneByName(m_GameDefinitionScene);
            if (!m_DefinitionScene.IsValid())
            {
                BootLoader.QuitApplication();
                yield break;
            }

            if (!SceneManager.SetActiveScene(m_DefinitionScene))
            {
                BootLoader.QuitApplication();
                yield break;
            }

            if (!Singleton<GameDefinition>.Exists)
            {
                BootLoader.QuitApplication();
                yield break;
            }

            m_GlobalPreferences = this.AddSimpleSystem<PlayerData>("GlobalPreferences");
            Singleton<GameDefinition>.Instance.InitGamePreferences(m_GlobalPreferences);

            Singleton<InputSystem>.Instance.SetMaxLocalPlayers(Singleton<GameDefinition>.Instance.m_MaxLocalPlayers);

            GameFlow flow = Singleton<GameDefinition>.Instance.GetGameFlowController();

            Singleton<ScreenOverlayManager>.Instance.InitLoadingScreen(Singleton<GameDefinition>.Instance.m_LoadingScreenPrefab);

            flow.Init(m_DefinitionScene, this);

            if (!LaunchController.QuickBoot)
            {
                // Each enabled splash is awaited to completion before the next starts, with the
                // epilepsy warning always first.
                if (m_EpilepsySplash)
                    yield return StartCoroutine(SplashVideo("EpilepsyWarning"));

                if (m_ValdemexSplash)
                    yield return StartCoroutine(SplashVideo("ValdemexSplash"));

                if (m_ReflectionsSplash)
                    yield return StartCoroutine(SplashVideo("ReflectionsSplash"));
            }

            ProtectSceneFromLoad(m_DefinitionScene);
            // Booted becomes true before extensions and the flow boot, so code they run sees boot
            // as complete.
            SignalBootComplete();

            transform.Instantiate(m_EventSystemPrefab, default(Vector3), default(Quaternion));

            BootAllExtensions();
            flow.Boot();
        }

        private void OnValidate()
        {
            // Unity calls OnValidate in the editor when inspector values change, so the null
            // camera check also runs while editing.
            HandleSceneInjection();
        }
        private void HandleSceneInjection()
        {
            CreateNullCameraIfMissing();
        }
    }
}
