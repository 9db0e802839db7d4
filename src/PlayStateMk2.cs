/*
 * Drives the game's top-level flow as a queue of named jobs, run one at a time from Update. Public
 * entry points such as RestartLevel or GotoNextLevel clear the queue and add a sequence of job
 * names. StartNextJob dispatches each name: a job either completes at once or starts a coroutine
 * that calls CompleteCurrentJob when done, such as the fade, load and unpause path or the wait for
 * a player. While enabled after boot, the object publishes itself as the static instance and
 * queues the launch sequence.
 */
using Discord;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlayStateMk2 : GameState
{
	/// <summary>
	/// Set in OnEnable once booted, and cleared in OnDisable only by the same object.
	/// </summary>
	private static PlayStateMk2 s_Instance;

	public static PlayStateMk2 Instance
	{
		get
		{
			return s_Instance;
		}
	}

	public GameObject m_GameIntroPrefab;
	private Animator m_Intro;
	private ToggleScript m_IntroToggle;

	public GameObject m_HudMenuPrefab;
	public GameObject m_PressStartMainMenuScreenPrefab;

	public float m_FadeDuration = 0.45f;

	/// <summary>
	/// Stored by HandleFadeAndStartLoad and called at the end of HandlePostLevelLoad, after the
	/// launch commands have finished.
	/// </summary>
	private VoidDelegate m_PostLevelLoadCall = null;

	[System.Serializable]
	class PlayStateJob
	{
		public string comm;
		public int val;
	}
	private List<PlayStateJob> m_Jobs = new List<PlayStateJob>();
	/// <summary>
	/// m_NextJob is the index of the next job to dispatch. m_WaitingOnJob is true from dispatch
	/// until CompleteCurrentJob runs.
	/// </summary>
	private int m_NextJob = 0;
	private bool m_WaitingOnJob = false;

	public bool m_AllowGameSaveInEditor = false;

	public override void OnBoot()
	{
		SetAsTriggeredByFinish();

		// Until we upgrade this state to MkII, we dont want to check for new input here 
		InputSystem.Instance.m_CheckForNewDevice = false;
	}

	/// <summary>
	/// Empties the queue and rewinds the index but leaves m_WaitingOnJob as it is. A sequence added
	/// while a job is pending therefore starts only after that job's callback runs.
	/// </summary>
	public void ClearJobs()
	{
		m_Jobs.Clear();
		m_NextJob = 0;
	}

	public void AddJob(string comm, int val =0)
	{
		PlayStateJob nj = new PlayStateJob();
		nj.comm = comm;
		nj.val = val;
		m_Jobs.Add(nj);
	}

	/// <summary>
	/// Passed as the callback to asynchronous jobs. Clearing the flag lets the next Update dispatch
	/// the following job.
	/// </summary>
	private void CompleteCurrentJob()
	{
		m_WaitingOnJob = false;
	}

	/// <summary>
	/// Dispatches jobs in order until one is left pending. Jobs that finish synchronously clear the
	/// flag inside their case, so several run in the same frame. E.g. selectLevel, saveGame and
	/// stopMusic all run, then loadLevel leaves the flag set and the loop stops until its callback.
	/// Once the index passes the end, ClearJobs empties the list and the Count check ends the loop.
	/// </summary>
	private void StartNextJob()
	{
		while (!m_WaitingOnJob && m_Jobs.Count > 0)
		{
			if (m_NextJob < m_Jobs.Count)
			{
				// Set before dispatch, so a case that completes at once clears it again and the
				// loop carries on.
				m_WaitingOnJob = true;

				PlayStateJob job = m_Jobs[m_NextJob];
				m_NextJob++;

				switch (job.comm)
				{
					case "saveGame":
						{
							// In the editor saving is skipped unless m_AllowGameSaveInEditor is set,
							// but the job still completes so the queue keeps going.
							if (!Application.isEditor || m_AllowGameSaveInEditor)
							{
								BubblesGame.BubblesInstance.SaveGame();
							}
							CompleteCurrentJob();
							break;
						}
					case "selectLevel":
						{
							// Records the chosen level id and marks the game as not new, ahead of
							// any save or load queued after it.
							BubblesGame.SetPlayerDataValue("LevelID", job.val);
							BubblesGame.SetPlayerDataValue("IsNewGame", false);
							CompleteCurrentJob();
							break;
						}
					case "selectNextLevel":
						{
							BubblesGame.BubblesInstance.SetProgressDataForNextLevel();
							CompleteCurrentJob();
							break;
						}
					case "selectBonusLevel":
						{
							BubblesGame.BubblesInstance.SetProgressDataForBonusLevel();
							CompleteCurrentJob();
							break;
						}
					case "loadLevel":
						{
							// Launch commands are prepared before the fade begins. The job
							// completes only when the post-load path calls back.
							BubblesGame.SetupLaunchCommands();
							RequestFadeAndLoadExpectedLevel(CompleteCurrentJob);
							break;
						}
					case "showPressStartMenu":
						{
							
							MenuManager.OpenMenu(m_PressStartMainMenuScreenPrefab);

							CompleteCurrentJob();
							break;
						}
					case "waitOnStart":
						{
							// Completes once any player session exists, checked every frame.
							this.StartCoroutine(WaitOnStart(CompleteCurrentJob));
							break;
						}
					case "startMusic":
						{
							if (MusicSync.Exists)
							{
								MusicSync.Instance.StartGame();
							}
							CompleteCurrentJob();
							break;
						}
					case "stopMusic":
						{
							if (MusicSync.Exists)
							{
								MusicSync.Instance.StopMusic();
							}
							CompleteCurrentJob();
							break;
						}
					case "overViewCamera":
						{
							BubblesGame.BubblesInstance.GetPlayInstance().SwitchToOverviewCamera();
							CompleteCurrentJob();
							break;
						}
					case "playGameIntro":
						{
							ShowIntroSequence(CompleteCurrentJob);
							break;
						}
					case "startPlay":
						{
							// Completes after HandlePlayStartForCurrentLevel has spawned the
							// avatar and released input.
							this.StartCoroutine(HandlePlayStartForCurrentLevel(CompleteCurrentJob));
							break;
						}
					case "initialiseUPlay":
						{
							ClubActions.Instance.Initialise();
							ClubRewards.Instance.Initialise();
							DNA.Instance.Initialise();
							CompleteCurrentJob();
							break;
						}
					// The job stays pending until the save data is ready, polled each frame.
					case "waitOnUplayFetch":
						{
							this.StartCoroutine(WaitOnUplayFetch(CompleteCurrentJob));
							break;
						}
				}
			}
			else
			{
				ClearJobs();
			}
		}
	}

	/// <summary>
	/// Nothing runs before boot; after that, the queue is advanced every frame.
	/// </summary>
	private void Update()
	{
		if (!BootLoader.Booted)
		{
			return;
		}

		StartNextJob();
	}

	/// <summary>
	/// With no intro prefab there is nothing to show and the callback is called at once.
	/// </summary>
	private void ShowIntroSequence(VoidDelegate callOnIntroComplete)
	{
		if (m_GameIntroPrefab != null)
		{
			this.StartCoroutine(HandleIntro(callOnIntroComplete));
		}
		else
		{
			callOnIntroComplete();
		}
	}

	private IEnumerator WaitOnUplayFetch(VoidDelegate callWhenReady)
	{
		while (!UPlay.Instance.IsSaveDataReady())
		{
			yield return null;
		}

		callWhenReady();
	}

	IEnumerator WaitOnStart(VoidDelegate callWhenPlayerJoined)
	{
		while (!PlayerSessionManager.AnyPlayers)
		{
			yield return null;
		}

		callWhenPlayerJoined();
	}

	/// <summary>
	/// The intro prefab is created while the overlay covers the screen, and the overlay is then
	/// released. The job waits until the intro's ToggleScript reports true, and with no toggle it
	/// completes at once. The animator is kept in m_Intro so that HandlePlayStartForCurrentLevel
	/// can destroy the intro later.
	/// </summary>
	IEnumerator HandleIntro(VoidDelegate callOnIntroComplete)
	{
		ScreenOverlayManager.RequestOverlay(this);

		yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();

		GameObject game_intro = transform.Instantiate(m_GameIntroPrefab);
		MenuLocaliser.LocalizeMenu(game_intro);

		m_Intro = game_intro.GetComponentInChildren<Animator>();
		m_IntroToggle = game_intro.GetComponentInChildren<ToggleScript>();

		ScreenOverlayManager.ReleaseOverlay(this);

		if (m_IntroToggle != null)
		{
			while (!m_IntroToggle.m_State)
			{
				yield return null;
			}
		}

		callOnIntroComplete();
	}

	private void RequestFadeAndLoadExpectedLevel(VoidDelegate postLoadHandler)
	{
		this.StartCoroutine(HandleFadeAndStartLoad(postLoadHandler));
	}

	/// <summary>
	/// First half of a level change: stop listening, stop all sound, pause, cover the screen, then
	/// clear the current level and run the launch commands. The stored callback waits for the
	/// second half in HandlePostLevelLoad.
	/// </summary>
	IEnumerator HandleFadeAndStartLoad(VoidDelegate postLoadHandler)
	{
		StopListening();

		AkSoundEngine.StopAll();

		PauseManager.PauseGame(this);

		m_PostLevelLoadCall = postLoadHandler;

		ScreenOverlayManager.RequestOverlay(this);

		// wait for the screen to cover
		yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();

		BubblesGame.BubblesInstance.UnspawnAll();
		BubblesGame.BubblesInstance.CleanupLevel();
		LaunchController.ResetLaunchCommands();
		// CompletedLaunchCommands is the continuation, and the loadLevel job stays pending until
		// the whole post-load coroutine has run.
		LaunchController.ExecuteLaunchCommands(CompletedLaunchCommands);

		// DEBUG
		bool ownsDLC = Singleton<UPlay>.Instance.IsOwned(9798);
		if (ownsDLC)
		{
			Console.Log("UPlay DLC 9798 is Owned");
		}
		else
		{
			Console.Log("UPlay DLC 9798 NOT is Owned");
		}

		ownsDLC = Singleton<UPlay>.Instance.IsOwned(9797);
		if (ownsDLC)
		{
			Console.Log("UPlay Game 9797 is Owned");
		}
		else
		{
			Console.Log("UPlay Game 9797 NOT is Owned");
		}
		// END Debug
	}

	private void CompletedLaunchCommands()
	{
		this.StartCoroutine(HandlePostLevelLoad());
	}

	/// <summary>
	/// Waits for the scene loader, then 2 seconds of unscaled real time. It then signals
	/// LevelLoaded, uncovers the screen and unpauses before calling the stored callback, which for
	/// the loadLevel job is CompleteCurrentJob.
	/// </summary>
	private IEnumerator HandlePostLevelLoad()
	{
		while (Singleton<SceneLoader>.Instance.IsLoading)
		{
			yield return null;
		}

		yield return new WaitForSecondsRealtime(2f);

		GameFlow.SignalEvent("LevelLoaded");

		Singleton<ScreenOverlayManager>.Instance.FadeDuration = m_FadeDuration;

		ScreenOverlayManager.ReleaseOverlay(this);

		// wait for the screen to uncover
		yield return ScreenOverlayManager.YieldUntilScreenPartiallyUncovered();

		PauseManager.UnPause(this);

		m_PostLevelLoadCall();
	}

	private void OnPressStartLevelLoaded()
	{
		MenuManager.OpenMenu(m_PressStartMainMenuScreenPrefab);
	}

	/// <summary>
	/// Builds the JSON payload by hand; e.g. 37 bubbles and false give
	/// {"collected_bubbles":37,"level_completed":false}.
	/// </summary>
	void SendAnalyticsLevelStop(bool levelCompleted)
	{
		int collectedBubbles = BubblesGame.GetPlayerDataInt("TotalBubbleCount");
		string completed = levelCompleted ? "true" : "false";
		string levelData = "{\"collected_bubbles\":" + collectedBubbles + ",\"level_completed\":" + completed + "}";

		Singleton<DNA>.Instance.StopContext("Level", levelData);
	}

	/// <summary>
	/// Ids 0 to 4 map to fixed names. Any other id is sent as its number, e.g. 7 becomes "7".
	/// </summary>
	static string GetLevelName(int levelId)
	{
		switch (levelId)
		{
			case 0:
				return "naivety";
			case 1:
				return "excitement";
			case 2:
				return "desire";
			case 3:
				return "joy";
			case 4:
				return "bonus";
			default:
				{
					return levelId.ToString();
				}
		}
	}
	/// <summary>
	/// Turns mouse motion off, waits for a player and uses player 0. Movement input is blocked from
	/// the HUD opening until the camera switch and intro removal are done, and released just before
	/// the callback.
	/// </summary>
	private IEnumerator HandlePlayStartForCurrentLevel(VoidDelegate callWhenDone)
	{
		InputSystem.AllowMouseMotionAndCursor = false;

		while (!PlayerSessionManager.AnyPlayers)
		{
			yield return null;
		}

		PlayerSession player = PlayerSessionManager.GetPlayer(0);

		int levelId = BubblesGame.GetPlayerDataInt("LevelID");
		Singleton<DNA>.Instance.StartContext("Level", GetLevelName(levelId));

		// wait for the screen to uncover
		yield return ScreenOverlayManager.YieldUntilScreenPartiallyUncovered();

		// ensure no error statuses causing problems
		player.Data.ClearTemporaryStatuses();

		// Open the HUD
		MenuManager.OpenPlayerMenu(m_HudMenuPrefab, player);

		// block inputs until we are done with the intro 
		InputSystem.Filter.BlockFilter("move");

		// spawn the avatar and signal the player is dropped into the scene
		BubblesGame.BubblesInstance.GetPlayInstance().SpawnBubbleAvatar();
		GameFlow.SignalEvent("PlayerCreated");

		// hand control to the main play camera
		while (!BubblesGame.BubblesInstance.GetPlayInstance().CanSwitchToPlayCamera())
		{
			yield return null;
		}

		BubblesGame.BubblesInstance.GetPlayInstance().SwitchToPlayCamera();

		// remove any intro anim
		if (m_Intro)
		{
			ExtendedMonoBehaviour.CorrectDestroy(m_Intro.gameObject);
			m_Intro = null;
		}

		// small delay for the starting hint to appear if we have fresh avatar
		if (levelId != 0)
		{
			yield return 0.5f.Seconds(); ;
		}

		// clear this lock
		InputSystem.Filter.UnblockFilter("move");

		// let the state continue
		callWhenDone();
	}

	/// <summary>
	/// Plays the level already loaded, without reloading it: the intro for level 0 only, then music
	/// and play.
	/// </summary>
	public void ContinueGameSelectedFromMainMenu()
	{
		int levelid = BubblesGame.GetPlayerDataInt("LevelID");
		
		ClearJobs();

		if (levelid == 0)
		{
			AddJob("playGameIntro");
		}

		AddJob("startMusic");
		AddJob("startPlay");
	}

	/// <summary>
	/// Reselects, saves and reloads the current level, ending at the press-start menu. No startPlay
	/// is queued, so the queue empties there.
	/// </summary>
	public void ReturnToMainMenu()
	{
		SendAnalyticsLevelStop(false);

		ClearJobs();
		int levelid = BubblesGame.GetPlayerDataInt("LevelID");
		AddJob("selectLevel", levelid);
		AddJob("saveGame");
		AddJob("stopMusic");
		AddJob("loadLevel");
		AddJob("overViewCamera");
		AddJob("showPressStartMenu");
	}

	/// <summary>
	/// If the requested id is already selected, the level is played as it stands, with no analytics
	/// stop, save or reload. Otherwise the full PlaySpecificLevel sequence runs.
	/// </summary>
	public void PlaySpecificLevelOrCurrentLevel(int id)
	{
		int levelid = BubblesGame.GetPlayerDataInt("LevelID");

		if (levelid == id)
		{
			ClearJobs();

			if (id == 0)
			{
				AddJob("playGameIntro");
			}

			AddJob("startMusic");
			AddJob("startPlay");
		}
		else
		{
			PlaySpecificLevel(id);
		}
	}

	/// <summary>
	/// The same reload sequence as PlaySpecificLevel for the current id, except that no saveGame
	/// job is queued.
	/// </summary>
	public void RestartLevel()
	{
		SendAnalyticsLevelStop(false);

		ClearJobs();
		int levelid = BubblesGame.GetPlayerDataInt("LevelID");
		AddJob("selectLevel", levelid);
		AddJob("stopMusic");
		AddJob("loadLevel");
		AddJob("overViewCamera");

		if (levelid == 0)
		{
			AddJob("playGameIntro");
		}

		AddJob("startMusic");
		AddJob("startPlay");
	}

	public void PlaySpecificLevel(int id)
	{
		SendAnalyticsLevelStop(false);

		ClearJobs();
		AddJob("selectLevel", id);
		AddJob("saveGame");
		AddJob("stopMusic");
		AddJob("loadLevel");
		AddJob("overViewCamera");

		if (id == 0)
		{
			AddJob("playGameIntro");
		}

		AddJob("startMusic");
		AddJob("startPlay");
	}

	/// <summary>
	/// Moves progress to the bonus level, saves, reloads and stops at the press-start menu.
	/// </summary>
	public void ReturnMainMenuAfterCompleteGame()
	{
		SendAnalyticsLevelStop(true);

		// highly dirty hack because CompleteCurrentJob doesnt account for being in the middle of a job 
		CompleteCurrentJob();

		ClearJobs();
		AddJob("selectBonusLevel");
		AddJob("saveGame");
		AddJob("stopMusic");
		AddJob("loadLevel");
		AddJob("overViewCamera");
		AddJob("showPressStartMenu");
	}

	/// <summary>
	/// Advances the progress data, saves, loads the next level and then starts play straight away.
	/// </summary>
	public void GotoNextLevel()
	{
		SendAnalyticsLevelStop(true);

		ClearJobs();
		AddJob("selectNextLevel");
		AddJob("saveGame");
		AddJob("stopMusic");
		AddJob("loadLevel");
		AddJob("overViewCamera");
		AddJob("startMusic");
		AddJob("startPlay");
	}

	/// <summary>
	/// Both branches load player data and queue the initialisation, the wait for save data, the
	/// level load, the overview camera and the press-start menu. Quick boot always goes on to wait
	/// for a player and play. Normal mode does so, with the intro, only when LoadPlayerData
	/// returned false; otherwise the queue stops at the menu.
	/// </summary>
	void HandleInitialGameLaunch()
	{
		if (LaunchController.QuickBoot)
		{
			// In quick boot mode we load the game data then proceed directly to the play 
			// of the level; this is basically for level design 

			// we always start a new game 
			BubblesGame.LoadPlayerData();
			AddJob("initialiseUPlay");
			AddJob("waitOnUplayFetch");
			AddJob("loadLevel");
			AddJob("overViewCamera");
			AddJob("showPressStartMenu");
			AddJob("waitOnStart");
			AddJob("startMusic");
			AddJob("startPlay");
		}
		else
		{

			bool loadedData = BubblesGame.LoadPlayerData();

			// In normal mode we go directly to the current level load, taking the 
			// player to the main menu 
			AddJob("initialiseUPlay");
			AddJob("waitOnUplayFetch");
			AddJob("loadLevel");
			AddJob("overViewCamera");
			AddJob("showPressStartMenu");

			if (!loadedData)
			{
				AddJob("waitOnStart");
				AddJob("playGameIntro");
				AddJob("startMusic");
				AddJob("startPlay");
			}
		}
	}

	/// <summary>
	/// The instance and the launch queue are set up only once booted.
	/// </summary>
	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			s_Instance = this;
			HandleInitialGameLaunch();
		}
	}

	/// <summary>
	/// Clears the static instance only if it still points here, so a newer instance is not wiped.
	/// </summary>
	void OnDisable()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}

		StopListening();
	}
}
