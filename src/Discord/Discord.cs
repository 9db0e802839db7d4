/*
 * Runs a screen fade and loading-screen overlay as a per-frame state machine, and boots the game
 * into a press-start screen, then menus or play. ScreenOverlayManager's Update moves the overlay
 * from off to solid, through a short grace period, then optionally reveals a loading or custom
 * overlay before fading back out. Callers hold the overlay up with RequestOverlay and
 * ReleaseOverlay, and queue one-shot callbacks that fire when a stage is reached.
 * SimpleBootLoader's coroutine sets up systems, scenes and splash videos, then hands control to
 * SimpleGameFlow, which uses the overlay to show the press-start prefab until a player joins.
 * MenuHandler ignores clicks while any overlay stage is active and wraps menu changes in overlay
 * fades, and VersionInfo loads a version asset from Resources on first use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Discord
{
/// <summary>
/// Reached through the static wrappers, each of which does nothing when no instance Exists, so
/// callbacks passed to them are then never run. Stage changes happen in Update, except that
/// RequestOverlayInternal starts a fade from OverlayOff and StopUsingCustomOverlayInternal can
/// force an exit from ShowMainOverlay.
/// </summary>
public class ScreenOverlayManager : Discord.DiscordSystem<ScreenOverlayManager>
{
    /// <summary>
    /// A full cycle runs OverlayOff, EntryFadeToSolid, EntryFadeGracePeriod, then
    /// EntryFadeFromSolid, ShowMainOverlay, ExitFadeToSolid and ExitFadeFromSolid while a requester
    /// holds on, or straight to ExitFadeFromSolid when none does; ExitFadeFromSolid ends in
    /// OverlayOff or reverses into EntryFadeToSolid.
    /// </summary>
    enum Stages
    {
        OverlayOff,
        EntryFadeToSolid,
        EntryFadeGracePeriod,
        EntryFadeFromSolid,
        ShowMainOverlay,
        ExitFadeToSolid,
        ExitFadeFromSolid,
    }

    FadeController m_Control;
    Stages m_Stage;
    GameObject m_LoadingScreenRoot;
    GameObject m_CustomOverlayRoot;

    List<GameObject> m_CustomOverlayPrefabs = new List<GameObject>();

    /// <summary>
    /// FadeDuration writes here; the value is copied into m_CurrentFadeDuration only at a stage
    /// change or a new request, so a fade already running keeps its speed.
    /// </summary>
    float m_NextFadeDuration = 0.45f;
    float m_CurrentFadeDuration = 0.45f;

    /// <summary>
    /// Shared progress of all four fades, carried from stage to stage; each fade adds or subtracts
    /// dt / m_CurrentFadeDuration without a reset, so a reversed fade resumes from where the last
    /// one stopped, and it can overshoot 0 or 1 by up to one frame's step.
    /// </summary>
    float m_FadeAmount;
    /// <summary>
    /// Countdown in seconds, reused by the grace period (0.15) and by ShowMainOverlay (1.0, then
    /// 0.1 while held).
    /// </summary>
    float m_WaitTime;
    /// <summary>
    /// Seconds since the last SetStage and reset only there; ShowMainOverlay uses it to stay up for
    /// at least one second.
    /// </summary>
    float m_StageTime;

    /// <summary>
    /// One-shot callback lists; each Check method fires and clears its list once its stage
    /// condition holds.
    /// </summary>
    VoidDelegate m_InvokeOnFullyCovered;
    VoidDelegate m_InvokeOnUncoverStart;
    VoidDelegate m_InvokeOnFullyUncovered;
    VoidDelegate m_InvokeOnLoadingScreen;

    /// <summary>
    /// Update reads IsSet only at its decision points, so a release does not stop a fade in
    /// progress and takes effect at the next check.
    /// </summary>
    BlockingSet m_Requesters = new BlockingSet();

    public bool IsScreenPartiallyCovered { get { return m_Stage != Stages.OverlayOff; } }

    public bool IsScreenFullyCovered
    {
        get
        {
            // Covered means every stage except off and the two fades that run between off and
            // solid, so the loading-screen stages and ExitFadeToSolid count as covered too.
            return m_Stage != Stages.OverlayOff && m_Stage != Stages.EntryFadeToSolid && m_Stage != Stages.ExitFadeFromSolid;
        }
    }

    public bool IsLoadingScreenFullyVisible
    {
        get
        {
            // True only once EntryFadeFromSolid has finished revealing the loading or custom
            // overlay.
            return m_Stage == Stages.ShowMainOverlay;
        }
    }

    /// <summary>
    /// Reads the duration in effect now but writes the one for the next stage, so a read right
    /// after a write can return the old value.
    /// </summary>
    public float FadeDuration
    {
        get
        {
            return m_CurrentFadeDuration;
        }

        set
        {
            m_NextFadeDuration = value;
        }
    }

    public static void RequestOverlay(UnityEngine.Object requester)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.RequestOverlayInternal(requester);
        }
    }

    public static void InvokeWhenFullyCovered(VoidDelegate call)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.InvokeWhenFullyCoveredInternal(call);
        }
    }

    public static void InvokeOnLoadingScreen(VoidDelegate call)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.InvokeOnLoadingScreenInternal(call);
        }
    }

    public static void InvokeWhenFullyUncovered(VoidDelegate call)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.InvokeWhenFullyUncoveredInternal(call);
        }
    }

    public static void InvokeOnUncoverStart(VoidDelegate call)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.InvokeOnUncoverStartInternal(call);
        }
    }

    public static void ReleaseOverlay(UnityEngine.Object requester)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.ReleaseOverlayInternal(requester);
        }
    }

    public static void UseCustomOverlay(GameObject prefab)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.UseCustomOverlayInternal(prefab);
        }
    }

    public static void StopUsingCustomOverlay(GameObject prefab)
    {
        if (ScreenOverlayManager.Exists)
        {
            ScreenOverlayManager.Instance.StopUsingCustomOverlayInternal(prefab);
        }
    }

    /// <summary>
    /// Duplicates are kept, so a prefab added twice is instantiated twice by EnableLoadingScreen.
    /// </summary>
    void UseCustomOverlayInternal(GameObject prefab)
    {
        m_CustomOverlayPrefabs.Add(prefab);
    }

    void StopUsingCustomOverlayInternal(GameObject prefab)
    {
        // List.Remove drops only the first matching entry.
        m_CustomOverlayPrefabs.Remove(prefab);

        // Forcing ExitFadeToSolid rebuilds the overlay: at solid, if a requester still holds it,
        // DisableLoadingScreen destroys the custom root and the grace period calls
        // EnableLoadingScreen again with the remaining prefabs or the standard loading screen.
        if (m_Stage == Stages.ShowMainOverlay)
        {
            SetStage(Stages.ExitFadeToSolid);
        }
    }

    void RequestOverlayInternal(UnityEngine.Object requester)
    {
        // Any number of requesters can block. The fade is started here only from OverlayOff; a
        // request arriving during ExitFadeFromSolid is picked up by Update, which reverses the
        // fade.
        m_Requesters.Block(requester);

        //overlay's off - start a new fade process
        if (m_Stage == Stages.OverlayOff)
        {
            m_CurrentFadeDuration = m_NextFadeDuration;
            // Set directly rather than through SetStage, so m_StageTime is not reset here; the
            // entry fade does not read it.
            m_Stage = Stages.EntryFadeToSolid;
        }
    }

    void InvokeWhenFullyCoveredInternal(VoidDelegate call)
    {
        // The check runs after adding, so when the screen is already covered the call runs at once
        // inside this method instead of waiting for a later Update.
        m_InvokeOnFullyCovered += call;
        CheckFullyCoveredInvokes();
    }

    void InvokeOnLoadingScreenInternal(VoidDelegate call)
    {
        m_InvokeOnLoadingScreen += call;
        CheckLoadingScreenInvokes();
    }

    void InvokeWhenFullyUncoveredInternal(VoidDelegate call)
    {
        m_InvokeOnFullyUncovered += call;
        CheckFullyUncoveredInvokes();
    }

    void InvokeOnUncoverStartInternal(VoidDelegate call)
    {
        m_InvokeOnUncoverStart += call;
        CheckUncoverStartInvokes();
    }

    void ReleaseOverlayInternal(UnityEngine.Object requester)
    {
        m_Requesters.Unblock(requester);
    }

    /// <summary>
    /// Must run before any request reaches a fade stage, since Update writes m_Control.Value with
    /// no null check; the first FadeController among the instantiated prefab's children is the one
    /// driven.
    /// </summary>
    public void Init()
    {
        GameObject prefab = Resources.Load("FadeScreen") as GameObject;

        GameObject cameraObj = transform.Instantiate(prefab);
        m_Control = cameraObj.GetComponentInChildren<FadeController>();
    }

    /// <summary>
    /// A null prefab leaves no standard loading screen, so ShowMainOverlay then shows only custom
    /// prefabs or nothing; DisableLoadingScreen makes a new instance start hidden.
    /// </summary>
    public void InitLoadingScreen(GameObject prefab)
    {
        if (prefab != null)
        {
            m_LoadingScreenRoot = transform.Instantiate(prefab);
        }

        DisableLoadingScreen();
    }

    /// <summary>
    /// The standard loading screen is only hidden, but the custom root is destroyed, so each
    /// EnableLoadingScreen builds the custom prefabs afresh.
    /// </summary>
    void DisableLoadingScreen()
    {
        if (m_LoadingScreenRoot)
        {
            m_LoadingScreenRoot.SetActive(false);
        }

        if (m_CustomOverlayRoot)
        {
            GameObject.Destroy(m_CustomOverlayRoot);
            m_CustomOverlayRoot = null;
        }
    }

    /// <summary>
    /// Custom prefabs take precedence, and while any are registered the standard loading screen
    /// stays inactive. Both paths run MenuLocaliser over the hierarchy before it is shown.
    /// </summary>
    void EnableLoadingScreen()
    {
        if (m_CustomOverlayPrefabs.Count > 0)
        {
            m_CustomOverlayRoot = ExtendedMonoBehaviour.CheckForOrAddChild(gameObject, "Custom");

            foreach (GameObject prefab in m_CustomOverlayPrefabs)
            {
                m_CustomOverlayRoot.transform.Instantiate(prefab);
            }

            MenuLocaliser.LocalizeMenu(m_CustomOverlayRoot);
        }
        else if (m_LoadingScreenRoot)
        {
            MenuLocaliser.LocalizeMenu(m_LoadingScreenRoot);
            m_LoadingScreenRoot.SetActive(true);
        }
    }

    void CheckFullyCoveredInvokes()
    {
        if (IsScreenFullyCovered && m_InvokeOnFullyCovered != null)
        {
            // The list is copied and cleared before invoking, so each callback runs once and a
            // callback that registers another adds it to a fresh list; with the condition still
            // true, that new one runs at once, nested inside this call.
            VoidDelegate calls = m_InvokeOnFullyCovered;
            m_InvokeOnFullyCovered = null;
            calls();
        }
    }

    void CheckLoadingScreenInvokes()
    {
        if (IsLoadingScreenFullyVisible && m_InvokeOnLoadingScreen != null)
        {
            VoidDelegate calls = m_InvokeOnLoadingScreen;
            m_InvokeOnLoadingScreen = null;
            calls();
        }
    }

    void CheckUncoverStartInvokes()
    {
        // Uncover-start counts as reached from ExitFadeFromSolid onward, including after the
        // overlay is fully off, so late registrations still run.
        if (m_Stage == Stages.ExitFadeFromSolid || m_Stage == Stages.OverlayOff)
        {
            if (m_InvokeOnUncoverStart != null)
            {
                VoidDelegate calls = m_InvokeOnUncoverStart;
                m_InvokeOnUncoverStart = null;
                calls();
            }
        }
    }

    void CheckFullyUncoveredInvokes()
    {
        if (m_Stage == Stages.OverlayOff && m_InvokeOnFullyUncovered != null)
        {
            VoidDelegate calls = m_InvokeOnFullyUncovered;
            m_InvokeOnFullyUncovered = null;
            calls();
        }
    }

    void SetStage(Stages stage)
    {
        // Re-entering the current stage is ignored, which leaves m_StageTime and the fade duration
        // unchanged. Example: FadeDuration set to 1.0 during EntryFadeToSolid leaves that fade at
        // 0.45 and applies 1.0 from EntryFadeGracePeriod on.
        if (stage != m_Stage)
        {
            m_CurrentFadeDuration = m_NextFadeDuration;

            m_StageTime = 0f;
            m_Stage = stage;
        }
    }

    void Update()
    {
        // Unscaled time keeps fades running when Time.timeScale is 0, and the 0.033 cap limits one
        // frame's step after a long frame. Example: with a 0.45 second fade and 0.033 second
        // frames, each frame moves the fade by about 0.073, so a fade takes about 14 frames.
        float dt = Mathf.Min(0.033f, Time.unscaledDeltaTime);

        switch (m_Stage)
        {
            case Stages.OverlayOff:
                break;
            case Stages.EntryFadeToSolid:
                m_FadeAmount += dt / m_CurrentFadeDuration;
                if (m_FadeAmount >= 1.0f)
                {
                    // The screen stays solid for 0.15 seconds, during which the fully-covered
                    // callbacks fired just below can act, before the overlay decides whether to
                    // show the loading screen.
                    m_WaitTime = 0.15f;
                    m_Control.Value = 1.0f;
                    SetStage(Stages.EntryFadeGracePeriod);
                    CheckFullyCoveredInvokes();
                }
                else
                {
                    m_Control.Value = m_FadeAmount;
                }
                break;
            case Stages.EntryFadeGracePeriod:
                m_WaitTime -= dt;
                if (m_WaitTime <= 0f)
                {
                    // With no requester left, the loading screen is skipped and the fade-out
                    // starts from the current m_FadeAmount, which is at or just above 1.
                    if (!m_Requesters.IsSet)
                    {
                        SetStage(Stages.ExitFadeFromSolid);
                        CheckUncoverStartInvokes();
                    }
                    else
                    {
                        EnableLoadingScreen();
                        // Reset to exactly 1 so revealing the loading screen takes the full fade
                        // duration.
                        m_FadeAmount = 1.0f;
                        SetStage(Stages.EntryFadeFromSolid);
                    }
                }
                break;
            case Stages.EntryFadeFromSolid:
                m_FadeAmount -= dt / m_CurrentFadeDuration;
                if (m_FadeAmount <= 0f)
                {
                    SetStage(Stages.ShowMainOverlay);
                    CheckLoadingScreenInvokes();
                    // This 1.0 wait is used only if the last requester released before the
                    // one-second minimum ran out; otherwise it is replaced by 0.1 while held.
                    m_WaitTime = 1.0f;
                    m_Control.Value = 0f;
                }
                else
                {
                    m_Control.Value = m_FadeAmount;
                }
                break;
            case Stages.ShowMainOverlay:
                // Example: released at 0.5 seconds, the 1.0 wait starts counting at 1.0 and the
                // exit begins near 2.0; still held at 1.0 and released at 3.0, the wait stays 0.1
                // until the release and the exit begins near 3.1.
                if (m_StageTime >= 1.0f)
                {
                    if (m_Requesters.IsSet)
                    {
                        m_WaitTime = 0.1f;
                    }
                    else
                    {
                        m_WaitTime -= dt;
                        if (m_WaitTime <= 0)
                        {
                            SetStage(Stages.ExitFadeToSolid);
                        }
                    }
                }
                break;
            case Stages.ExitFadeToSolid:
                m_FadeAmount += dt / m_CurrentFadeDuration;
                if (m_FadeAmount >= 1.0f)
                {
                    m_WaitTime = 0.15f;
                    m_Control.Value = 1.0f;

                    // A requester still holding at solid, as after StopUsingCustomOverlay, sends
                    // the cycle back through the grace period so the overlay is rebuilt; otherwise
                    // the screen uncovers. Both paths tear down the loading screen while the
                    // screen is solid.
                    if (m_Requesters.IsSet)
                    {
                        SetStage(Stages.EntryFadeGracePeriod);
                        DisableLoadingScreen();
                    }
                    else
                    {
                        SetStage(Stages.ExitFadeFromSolid);
                        DisableLoadingScreen();
                        CheckUncoverStartInvokes();
                    }
                }
                else
                {
                    m_Control.Value = m_FadeAmount;
                }
                break;
            case Stages.ExitFadeFromSolid:
                m_FadeAmount -= dt / m_CurrentFadeDuration;
                // A new request while fading out reverses direction from the current m_FadeAmount
                // instead of finishing. Example: at 0.6, EntryFadeToSolid climbs from 0.6 and
                // takes 0.4 of a fade duration to reach solid.
                if (m_Requesters.IsSet)
                {
                    SetStage(Stages.EntryFadeToSolid);
                }
                else
                {
                    if (m_FadeAmount <= 0f)
                    {
                        SetStage(Stages.OverlayOff);
                        m_Control.Value = 0f;
                        CheckFullyUncoveredInvokes();
                    }
                    else
                    {
                        m_Control.Value = m_FadeAmount;
                    }
                }
                break;
        }

        m_StageTime += dt;
    }

    /// <summary>
    /// Returns at once when the overlay is off rather than waiting for a fade that has not begun;
    /// Instance is read directly, so the manager must exist when this runs.
    /// </summary>
    public static System.Collections.IEnumerator YieldUntilScreenFullyCovered()
    {
        if (ScreenOverlayManager.Instance.IsScreenPartiallyCovered)
        {
            while (!ScreenOverlayManager.Instance.IsScreenFullyCovered)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Waits through every remaining stage, including any loading screen, until OverlayOff.
    /// </summary>
    public static System.Collections.IEnumerator YieldUntilScreenFullyUncovered()
    {
        while (ScreenOverlayManager.Instance.IsScreenPartiallyCovered)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until the fade-out has begun, the same condition that fires uncover-start callbacks.
    /// </summary>
    public static System.Collections.IEnumerator YieldUntilScreenPartiallyUncovered()
    {
        if (ScreenOverlayManager.Instance.IsScreenPartiallyCovered)
        {
            while (ScreenOverlayManager.Instance.m_Stage != Stages.ExitFadeFromSolid && ScreenOverlayManager.Instance.m_Stage != Stages.OverlayOff)
            {
                yield return null;
            }
        }
    }
}
/// <summary>
/// Boot sequence set up in the inspector; Start runs HandleBoot as a coroutine, which ends by
/// handing the prefabs and destinations below to SimpleGameFlow.
/// </summary>
[AddComponentMenu("Discord/Framework/SimpleBootloader")]
public class SimpleBootLoader : BootLoader
{
    [Header("Prefabs")]
    public GameObject m_EventSystemPrefab;
    public GameObject m_LoadingScreenPrefab;
    public GameObject m_PressStartScreenPrefab;
    public GameObject m_MainMenuPrefab;
    public GameObject m_OptionsMenuPrefab;

    /// <summary>
    /// Where SimpleGameFlow goes after press start: the first field on a normal boot, the second on
    /// a quick boot.
    /// </summary>
    public SimpleGameFlow.BootPath m_StandardBootDestiniation = SimpleGameFlow.BootPath.MainMenu;
    public SimpleGameFlow.BootPath m_QuickBootDestiniation = SimpleGameFlow.BootPath.Play;

    [Header("Params")]
    public int m_MaxLocalPlayers = 1;

    /// <summary>
    /// Left empty, no global scene is loaded.
    /// </summary>
    public string m_GlobalGameScene = string.Empty;
    /// <summary>
    /// First target for GotoPlay; a TargetLevel message can replace it.
    /// </summary>
    public string m_SingleGameLevel = "TestLevel";

    [Header("Startup")]
    public bool m_ShowValdemexSplash = true;
    public bool m_ShowReflectionsSplash = true;
    public bool m_ShowEpilepsySplash = true;

    /// <summary>
    /// When true, the press-start overlay is not shown and InputSystem is told to assume a mouse
    /// and keyboard device.
    /// </summary>
    public bool m_AssumeMouseKeyboard = false;
    
    void Start()
    {
        StartCoroutine(HandleBoot());
    }

    System.Collections.IEnumerator HandleBoot()
    {
        BuildQuickBootList();

        if (IsolateBootLoader())
        {
            //allow the seperate boot loader a frame to launch
            yield return null;
        }

        SignalBootStarted();

        CreateCriticalSystems();

        SimpleGameFlow gameFlow = this.AddSimpleSystem<SimpleGameFlow>();
        // InputSystem.Instance and ScreenOverlayManager.Instance are dereferenced directly, so
        // both must exist by this point.
        InputSystem.Instance.SetMaxLocalPlayers(m_MaxLocalPlayers);

        ScreenOverlayManager.Instance.InitLoadingScreen(m_LoadingScreenPrefab);

        if (m_AssumeMouseKeyboard)
        {
            InputSystem.AssumeMouseKeyboardDevice(true);
        }

        // One frame passes between creating systems and pre-booting extensions.
        yield return null;

        PreBootAllExtensions();

        if (EarlyExitRequested)
        {
            // HandleEarlyExit is polled once per frame until it returns true, then the application
            // quits and the rest of the boot never runs.
            while (!HandleEarlyExit())
            {
                yield return null;
            }

            QuitApplication();
        }
        else
        {
            if(!string.IsNullOrEmpty(m_GlobalGameScene))
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(m_GlobalGameScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                // LoadScene finishes on a later frame, so this yield comes before the lookup; a
                // scene still invalid afterwards is neither made active nor protected.
                yield return null;

                UnityEngine.SceneManagement.Scene globalScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(m_GlobalGameScene);

                if( globalScene.IsValid() )
                {
                    UnityEngine.SceneManagement.SceneManager.SetActiveScene(globalScene);
                    ProtectSceneFromLoad(globalScene);
                }
            }

            if (!LaunchController.QuickBoot)
            {
                if(m_ShowValdemexSplash)
                {
                    // Splashes play one after another, each awaited to completion, and all are
                    // skipped on a quick boot.
                    yield return StartCoroutine( SplashVideo("ValdemexSplash") );
                }

                if (m_ShowReflectionsSplash)
                {
                    yield return StartCoroutine(SplashVideo("ReflectionsSplash"));
                }

                if (m_ShowEpilepsySplash)
                {
                    yield return StartCoroutine(SplashVideo("EpilepsyWarning"));
                }
            }

            transform.Instantiate(m_EventSystemPrefab);

            BootAllExtensions();

            SignalBootComplete();

            // Init must come before Boot, because Boot goes straight to DoPressStart, which reads
            // the boot loader's settings through m_BootLoader.
            gameFlow.Init(this);
            gameFlow.Boot();
        }
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when this component's values change or load, so the
    /// null camera check runs outside play mode.
    /// </summary>
    void OnValidate()
    {
        HandleSceneInjection();
    }

    void HandleSceneInjection()
    {
        CreateNullCameraIfMissing();
    }
}
/// <summary>
/// Moves between press start, menus and play in response to events and messages, each of which
/// reports itself handled by returning true.
/// </summary>
public class SimpleGameFlow : GameFlow
{
    public enum BootPath
    {
        Play,
        MainMenu,
    }

    public enum GameArea
    {
        None,
        PressStart,
        MainMenu,
        OptionsMenu,
        Play,
    }

    SimpleBootLoader m_BootLoader;

    /// <summary>
    /// Starts at None, the enum default, so the first move to any real area takes effect.
    /// </summary>
    GameArea m_Area;

    string m_TargetLevel = string.Empty;

    public void Init(SimpleBootLoader boot)
    {
        m_BootLoader = boot;
        m_TargetLevel = m_BootLoader.m_SingleGameLevel;
    }

    public override void Boot()
    {
        GotoGameArea(GameArea.PressStart);
    }

    void GotoGameArea(GameArea newArea)
    {
        // Moving to the current area is ignored, so a repeated GotoPlay or GotoMainMenu neither
        // reopens a menu nor reruns launch commands.
        if (newArea != m_Area)
        {
            m_Area = newArea;

            switch (m_Area)
            {
                case GameArea.PressStart:
                    DoPressStart();
                    break;
                case GameArea.MainMenu:
                    MenuManager.OpenMenu(m_BootLoader.m_MainMenuPrefab, MenuOpenBehavior.replaceAll);
                    break;
                case GameArea.OptionsMenu:
                    MenuManager.OpenMenu(m_BootLoader.m_OptionsMenuPrefab, MenuOpenBehavior.replaceAll);
                    break;
                case GameArea.Play:
                    // GotoPlay fills the launch commands first unless the boot is quick, in which
                    // case the commands already queued are the ones executed.
                    LaunchController.ResetLaunchCommands();
                    LaunchController.ExecuteLaunchCommands(OnLaunchComplete);
                    break;
            }
        }
    }

    void OnLaunchComplete()
    {

    }

    protected override bool HandleMessage(string ev, string message)
    {
        // TargetLevel only stores the name, which the next GotoPlay uses outside a quick boot.
        if(ev == "TargetLevel")
        {
            m_TargetLevel = message;
        }
        else
        {
            StandardMessageHandler(ev, message, false);
        }

        return true;
    }

    protected override bool HandleEvent(string ev, UnityEngine.Object context)
    {
        switch(ev)
        {
            case "GotoPlay":
                GotoPlay();
                break;
            case "GotoOptions":
                // Without an options prefab the event is dropped and the area stays the same.
                if(m_BootLoader.m_OptionsMenuPrefab != null)
                {
                    GotoGameArea(GameArea.OptionsMenu);
                }
                break;
            case "GotoMainMenu":
                GotoGameArea(GameArea.MainMenu);
                break;
            default:
                StandardEventHandler(ev, context, false);
                break;
        }

        return true;
    }

    void GotoPlay()
    {
        // On a quick boot the launch commands already queued are kept, and m_TargetLevel is not
        // used.
        if (!LaunchController.QuickBoot)
        {
            LaunchController.ClearLaunchCommands();
            LaunchController.AddLaunchCommand(new Launch.LoadScene(m_TargetLevel, true, false));
        }

        GotoGameArea(GameArea.Play);
    }

    void GotoMainMenuIfItExists()
    {
        // Falls back to play when no main menu prefab is set.
        if(m_BootLoader.m_MainMenuPrefab != null)
        {
            GotoGameArea(GameArea.MainMenu);
        }
        else
        {
            GotoPlay();
        }
    }

    void GotoBootDestination(BootPath path)
    {
        switch(path)
        {
            case BootPath.MainMenu:
                GotoMainMenuIfItExists();
                break;
            case BootPath.Play:
                GotoPlay();
                break;
        }
    }

    void HandlPressStartComplete()
    {
        if( LaunchController.QuickBoot )
        {
            GotoBootDestination(m_BootLoader.m_QuickBootDestiniation);
        }
        else
        {
            GotoBootDestination(m_BootLoader.m_StandardBootDestiniation);
        }
    }

    void DoPressStart()
    {
        // The request starts the fade, and because this requester still holds the overlay when the
        // grace period ends, EnableLoadingScreen instantiates the press-start prefab as a custom
        // overlay.
        if (!m_BootLoader.m_AssumeMouseKeyboard)
        {
            ScreenOverlayManager.RequestOverlay(this);
            ScreenOverlayManager.UseCustomOverlay(m_BootLoader.m_PressStartScreenPrefab);
        }

        // Registered in both modes, so a player joining is what ends press start either way.
        PlayerSessionManager.AddPlayerJoinHandler(OnNewPlayer);
    }

    void OnNewPlayer(PlayerSession player)
    {
        // Joins after press start has been left are ignored, and the handler removes itself on the
        // first join that counts.
        if(m_Area == GameArea.PressStart)
        {
            PlayerSessionManager.RemovePlayerJoinHandler(OnNewPlayer);
            
            if(!m_BootLoader.m_AssumeMouseKeyboard)
            {
                // Release comes before StopUsingCustomOverlay so that, with no other requester,
                // the forced ExitFadeToSolid uncovers the screen instead of looping back through
                // the grace period.
                ScreenOverlayManager.ReleaseOverlay(this);
                ScreenOverlayManager.StopUsingCustomOverlay(m_BootLoader.m_PressStartScreenPrefab);
            }

            HandlPressStartComplete();
        }
    }
}
}

namespace Discord
{
    [System.Serializable]
    public class StateEvent
    {
        public string m_Name = string.Empty;
        public string m_OwnerState = string.Empty;
    }
}

namespace Discord
{
/// <summary>
/// ScriptableObject asset loaded on first use; the static properties fall back to defaults when it
/// cannot be loaded.
/// </summary>
public class VersionInfo : ScriptableObject
{
    static uint m_featureVersion;

    [SerializeField]
    string m_buildErrorString = string.Empty;

    [SerializeField]
    int m_changeListNumber;

    static uint m_analyticsVersionMajor;
    static uint m_analyticsVersionMinor = 5;
    static uint m_ratingVersion = 1;

    static VersionInfo m_instance;
    public static VersionInfo Instance
    {
        get
        {
            if (m_instance != null)
            {
                return m_instance;
            }

            // A failed load leaves m_instance null, so the load is tried again on every later
            // access.
            m_instance = Resources.Load("VersionInfo", typeof(VersionInfo)) as VersionInfo;

            return m_instance;
        }
    }

    public static int ChangeListNumber
    {
        // Returns 0 when the asset is missing, and the setter then does nothing.
        get { return (Instance != null ? Instance.m_changeListNumber : 0); }
        set
        {
            if (Instance != null)
            {
                if (Instance.m_changeListNumber != value)
                {
                    Instance.m_changeListNumber = value;
                }
            }
        }
    }

    public static string BuildError
    {
        get { return (Instance != null ? Instance.m_buildErrorString : "Unable to load VersionInfo instance"); }
        set
        {
            if (Instance != null)
            {
                Instance.m_buildErrorString = value;
            }
        }
    }

    public static uint FeatureVersion
    {
        get { return m_featureVersion; }
    }

    public static string AnalyticsVersion
    {
        // With the initializers shown, major 0 and minor 5 give "0_5".
        get { return m_analyticsVersionMajor.ToString() + "_" + m_analyticsVersionMinor.ToString(); }
    }

    public static string RatingVersion
    {
        // Adds the rating number to AnalyticsVersion, giving "0_5_1" with the initializers shown.
        get { return m_analyticsVersionMajor.ToString() + "_" + m_analyticsVersionMinor.ToString() + "_" + m_ratingVersion.ToString(); }
    }

    [Discord.CommandLine("Version", "Shows the version of the current running version")]
    public static void Version()
    {
        // Prints the product name and change list number, which is 0 when the asset is missing.
        Discord.Console.Log(Application.productName + " " + VersionInfo.ChangeListNumber);
    }
}
}

namespace Discord
{
    /// <summary>
    /// Base for a menu screen. It sends its buttons' clicks by GameObject name to MenuManager and
    /// OnMenuClick, ignores clicks and cancel while the overlay is active, and caches text lookups;
    /// the virtual hooks are empty here for subclasses to override.
    /// </summary>
    public class MenuHandler : PlayerSpecificMonoBehaviour
    {
        int m_LayerID = -1;

        bool m_IsPoolMenu = false;
        /// <summary>
        /// Starts false, so clicks and cancel are ignored until AllowClickHandling is called or an
        /// overlay callback below sets it.
        /// </summary>
        bool m_CanHandleClicks = false;

        Dictionary<string, UITextSetter> m_TextParams;
        Dictionary<string, Text> m_TextCache = new Dictionary<string, Text>();

        public GameObject m_DefaultSelection;

        public bool IsPoolMenu
        {
            get
            {
                return m_IsPoolMenu;
            }
            set
            {
                m_IsPoolMenu = value;
            }
        }

        public int LayerID
        {
            get
            {
                return m_LayerID;
            }
            set
            {
                m_LayerID = value;
            }
        }

        public virtual void OnMenuOpen()
        {

        }

        public virtual void OnMenuClose()
        {

        }

        public virtual void OnMenuGainFocus()
        {

        }

        public virtual void OnMenuLooseFocus()
        {

        }

        public virtual bool OnMenuCancel()
        {
            return false;
        }

        public virtual void OnMenuClick(string name)
        {

        }

        public virtual void OnSubHandlerAdded(MenuSubHandler handler)
        {

        }

        public virtual void OnSubHandlerDisabled(MenuSubHandler handler)
        {

        }

        public virtual bool ContainsSelectables()
        {
            return false;
        }

        public void AllowClickHandling()
        {
            m_CanHandleClicks = true;
        }

        System.Collections.IEnumerator SelectButton(GameObject obj)
        {
            // EventSystem ignores a request to select the object already selected, so going
            // through null on an earlier frame makes obj be selected afresh.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            yield return null;

            UnityEngine.EventSystems.EventSystem.current.firstSelectedGameObject = obj;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(obj);
        }

        public void SelectDefaultOption()
        {
            if (m_DefaultSelection != null)
            {
                StartCoroutine(SelectButton(m_DefaultSelection));
            }
        }

        public void SelectOption(GameObject obj)
        {
            StartCoroutine(SelectButton(obj));
        }

        public void InjectButtonCallbacks()
        {
            InjectButtonCallbacks(gameObject);
        }

        public void InjectButtonCallbacks(GameObject obj)
        {
            // Passing true includes inactive buttons, so buttons hidden now still get handlers.
            UnityEngine.UI.Button[] buttons = obj.GetComponentsInChildren<UnityEngine.UI.Button>(true);
            int cnt = buttons.Length;

            for (int i = 0; i < cnt; ++i)
            {
				// Copied into a per-iteration local so each lambda captures its own button's name;
				// buttons sharing a name end up with the same handling.
				string name = buttons[i].name;

                // Only listeners added from code are cleared, so calling this again replaces the
                // injected handlers instead of doubling them.
                buttons[i].onClick.RemoveAllListeners();
                buttons[i].onClick.AddListener(() => { this.HandleButtonClick(name); } );
			}
		}

		public void FadeThenHandle(VoidDelegate call)
		{
            m_CanHandleClicks = false;

            // HandleOverlayRelease is registered before call, and the callbacks run in order, so
            // the hold is lifted before call runs. The screen stays solid during call because
            // stages only advance in Update, and call can request the overlay again to keep it up.
            ScreenOverlayManager.RequestOverlay(this);
            ScreenOverlayManager.InvokeWhenFullyCovered(HandleOverlayRelease);
            ScreenOverlayManager.InvokeWhenFullyCovered(call);

		}

        public void FadeCloseMenuThenHandle(VoidDelegate call)
        {
            m_CanHandleClicks = false;

            ScreenOverlayManager.RequestOverlay(this);
            // As in FadeThenHandle, but the menu is closed through MenuManager before call runs.
            ScreenOverlayManager.InvokeWhenFullyCovered(HandleFinalClose);
            ScreenOverlayManager.InvokeWhenFullyCovered(call);
        }

        public void GotoLoadingScreenCloseThenHandle(VoidDelegate call)
        {
            m_CanHandleClicks = false;

            ScreenOverlayManager.RequestOverlay(this);
            // Waits for ShowMainOverlay rather than for solid, so call runs with the loading or
            // custom overlay already revealed; this requester's hold is what makes the overlay
            // reach that stage.
            ScreenOverlayManager.InvokeOnLoadingScreen(HandleFinalClose);
            ScreenOverlayManager.InvokeOnLoadingScreen(call);
        }

		void HandleOverlayRelease()
		{
            ScreenOverlayManager.ReleaseOverlay(this);
            m_CanHandleClicks = true;
		}

		void HandleFinalClose()
		{
            ScreenOverlayManager.ReleaseOverlay(this);
            m_CanHandleClicks = true;
            MenuManager.CloseMenu(this);
        }
        
        public bool OnCancel()
        {
            // Ignored during every overlay stage, not only while fully covered, so input during a
            // fade cannot act on a menu that is being left.
            if (m_CanHandleClicks && !ScreenOverlayManager.Instance.IsScreenPartiallyCovered)
            {
                return OnMenuCancel();
            }

            return false;
        }

        public void HandleButtonClick(string name)
        {
            if (m_CanHandleClicks && !ScreenOverlayManager.Instance.IsScreenPartiallyCovered)
            {
                // MenuManager is told first, then the handler's own OnMenuClick.
                MenuManager.HandleButtonClick(name);
                OnMenuClick(name);
            }
        }

        public bool InsertElement(string childName, GameObject element)
        {
            // If no child has that name, the element is left untouched and false is returned.
            Transform child = this.FindInChildren(childName);
            if (child != null)
            {
                element.transform.SetParent(child);

                // Only buttons inside element are rewired, so this menu's other buttons keep their
                // handlers.
                InjectButtonCallbacks(element);
                MenuLocaliser.LocalizeMenu(element);

                if (IsClaimed)
                {
                    // The new element is assigned to a player only when this menu is claimed.
                    Player.AssignGameObject(element);
                }

                return true;
            }

            return false;
        }

        public Text GetText(string name)
        {
            Text text = null;

            // Only hits are cached, so a name with no match rescans all Text children on every
            // call.
            if (m_TextCache.TryGetValue(name, out text))
            {
                return text;
            }

            // With no includeInactive argument, Texts on inactive objects are not found, and the
            // first match in hierarchy order wins.
            Text[] texts = GetComponentsInChildren<Text>();

            int cnt = texts.Length;
            for (int i = 0; i < cnt; ++i)
            {
                if (texts[i].name == name)
                {
                    m_TextCache[name] = texts[i];
                    return texts[i];
                }
            }

            return null;
        }

        public void SetText(string name, string text)
        {
            Text textElement = GetText(name);

            if (textElement != null)
            {
                textElement.text = text;
            }
        }

        public void SetChildEnabled(string name, bool value)
        {
            Transform child = this.FindInChildren(name);
            if (child)
            {
                child.gameObject.SetActive(value);
            }
        }

        public void AddSubHandler(MenuSubHandler handler)
        {
            RectTransform rect = handler.GetComponent<RectTransform>();
            // A handler without a RectTransform is silently ignored: it is not parented,
            // initialised or reported.
            if (rect != null)
            {
                // Passing true keeps the handler's world position while it is parented.
                rect.SetParent(transform, true);
                handler.Init(this);
                handler.InjectButtonCallbacks();

                MenuLocaliser.LocalizeMenu(handler.gameObject);

                if (IsClaimed)
                {
                    Player.AssignGameObject(handler.gameObject);
                }

                OnSubHandlerAdded(handler);
            }
        }

        public void CloseSubHandler(MenuSubHandler handler)
        {
            handler.RequestClose();
        }

        UITextSetter FindTextSetter(string name, Transform curr)
        {
            // Depth-first: the first UITextSetter whose m_ParameterName matches, curr before its children.
            UITextSetter text = curr.GetComponent<UITextSetter>();

            // A setter whose parameter name differs does not end the search; its children are
            // still searched.
            if( text == null || !text.m_ParameterName.Equals(name) )
            {
                text = null;
                int cnt = curr.childCount;

                for( int i=0; i<cnt && text == null; ++i )
                {
                    text = FindTextSetter(name, curr.GetChild(i));
                }
            }

            return text;
        }

        public void SetTextParameter(string name, string value)
        {
            UITextSetter text = null;

            // The cache is created lazily and holds only found setters, so an unknown name
            // searches the whole hierarchy on every call and its value is dropped.
            if (m_TextParams != null)
            {
                m_TextParams.TryGetValue(name, out text);
            }

            if (text == null)
            {
                text = FindTextSetter(name, transform);
                if (text != null)
                {
                    if (m_TextParams == null)
                    {
                        m_TextParams = new Dictionary<string, UITextSetter>();
                    }

                    m_TextParams[name] = text;
                }
            }

            if(text != null)
            {
                text.SetText(value);
            }
        }
    }
}
