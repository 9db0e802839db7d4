/*
 * Drives the play flow of a level. After boot, OnEnable makes this the static instance and runs
 * RestartLevel, which tears the level down, picks the level from saved or pending data and runs
 * the launch commands. OnLaunchComplete then either re-arms player joins and events for players
 * already present, or runs HandleOverlay, which plays an intro and shows the overlay or main menu.
 * A joining player goes through HandleNewPlayer, which saves, spawns the avatar and moves to the
 * play camera. Completion and restart events lead to HandleLevelComplete and RestartLevel.
 * GotoLevel reuses the same teardown-and-load path for a chosen level.
 */
using UnityEngine;
using System;
using System.Collections;
using Discord;

public class PlayState : GameState
{	
	public float m_FadeDuration = 1.4f;	
	public GameObject m_LevelIntroMenuPrefab;
	public GameObject m_HudMenuPrefab;
	public GameObject m_WinMenuPrefab;
	public GameObject m_LoseMenuPrefab;
	public GameObject m_ScreenPrefab;
	public GameObject m_MainMenuPrefab;
	public GameObject m_GameIntroPrefab;
	public GameObject m_ShortIntroPrefab;
	public bool m_AllowGameSaveInEditor;
	
	private PlayInstance m_PlayInstance;
	private Animator m_Overlay;
	private Animator m_Intro;
	private ToggleScript m_IntroToggle;
	
	private GameEvent m_LevelStart = new GameEvent();
	private GameEvent m_PlayStart = new GameEvent();
	private GameEvent m_LevelComplete = new GameEvent();
	private GameEvent m_LevelRestart = new GameEvent();
	
	private bool m_ReturnPlayer = false;
	private bool m_AfterCredits = false;
	private bool m_SwitchLevelOnStartScreen = false;
	private bool m_IsNewGame = false;
	/// <summary>
	/// Stays -1 until a level is set. The static CurrentLevelID reports 0 while no instance exists.
	/// </summary>
	private int m_CurrentLevelID = -1;
	
	public static int CurrentLevelID
	{
		get
		{
			return ( s_Instance == null ) ? 0 : s_Instance.m_CurrentLevelID;
		}
	}

	public static bool IsBonusLevel
	{
		get
		{
			// A bonus level is recognised only by its number matching m_BonusLevelNumber.
			return ( BubblesGame.BubblesInstance != null) && ( CurrentLevelID == BubblesGame.BubblesInstance.m_BonusLevelNumber );
		}
	}

	public override void OnBoot()
	{
		// New-device checks stay off until a level has loaded; OnLaunchComplete or HandleOverlay
		// turns them back on.
		SetAsTriggeredByFinish();
		Singleton<InputSystem>.Instance.m_CheckForNewDevice = false;
	}

	public void SetupLaunchCommandsForLevelQithID(int id)
	{
		string levelName = BubblesGame.GetLevelName( id );
		// Clearing first leaves exactly one scene load in the command list.
		LaunchController.ClearLaunchCommands();
		LaunchController.AddLaunchCommand( new Discord.Launch.LoadScene( levelName, true, false ) );
	}

	/// <summary>
	/// Unscaled time until which OnGUI draws the version label. It starts at MaxValue, so the label
	/// shows until HandleOverlay sets a 4-second deadline.
	/// </summary>
	private float m_ShowVersionTime = float.MaxValue;
	private UnityEngine.Font m_Font = null;
	private UnityEngine.GUIStyle m_VerStyle = null;

	private void SetCurrentLevelID( int levelID )
	{
		if( m_CurrentLevelID != levelID )
		{
			m_CurrentLevelID = levelID;
		}
	}

	private void RestartLevel()
	{
		// Removes handlers and listeners first so nothing from the old level fires during the
		// reload. The game stays paused under this owner until OnLaunchComplete unpauses it.
		StopListening();
		PlayerSessionManager.RemovePlayerJoinHandler( OnNewPlayer );
		BubblesGame.BubblesInstance.UnspawnAll();
		BubblesGame.BubblesInstance.CleanupLevel();

		AkSoundEngine.StopAll();
		PauseManager.PauseGame( this );

		// Level 0 is the default; it is overwritten below only when saved data is read.
		SetCurrentLevelID( 0 ); 
		
		// Saved progress is read only outside the editor, or with m_AllowGameSaveInEditor set, and
		// never on quick boot.
		if ( !Application.isEditor || m_AllowGameSaveInEditor )
		{
			if ( !LaunchController.QuickBoot )
			{
				// With no players yet, progress comes from pending data that HandleNewPlayer later
				// claims for the joining player.
				if ( !PlayerSessionManager.AnyPlayers )
				{
					if ( PlayerSessionManager.LoadPendingPlayerData() )
					{
						int loadedLevelID = PlayerSessionManager.GetPendingDataInt( "LevelID" );
						// reset level if it is bigger than the max normal level
						if( loadedLevelID > BubblesGame.MaxLevelNumber )
						{
							// For example, with MaxLevelNumber 10 and a saved LevelID of 12, play
							// restarts at 0 and MaxLevelID becomes 10.
							PlayerSessionManager.SetPendingData( "LevelID", 0 );
							PlayerSessionManager.SetPendingData( "MaxLevelID", BubblesGame.MaxLevelNumber );
							loadedLevelID = 0;
						}
						SetCurrentLevelID( loadedLevelID );
					}
					else
					{
						// With no save found, the game is new, and ShowOverlayOrMainMenu shows the
						// main menu instead of the overlay.
						m_IsNewGame = true;
					}
				}
				else
				{
					PlayerSession player = PlayerSessionManager.GetPlayer( 0 );
					if ( player.Load() )
					{
						SetCurrentLevelID( player.Data.GetInt( "LevelID" ) );
					}
					else
					{
						m_IsNewGame = true;
					}
				}
				
				// On quick boot, or in the editor without saves, the existing launch commands are
				// left as they are.
				SetupLaunchCommandsForLevelQithID( m_CurrentLevelID );
			}
		}
		
		LaunchController.ResetLaunchCommands();
		// OnLaunchComplete runs once the commands finish, and it unpauses the game.
		LaunchController.ExecuteLaunchCommands( OnLaunchComplete );

		// Applies only on quick boot, where the level id is taken from the scene being loaded.
		SetQuickBootID();
	}
	
	public static void SignalSeenCredits()
	{
		if ( s_Instance != null )
		{
			s_Instance.m_AfterCredits = true;
		}
	}

	public static void GotoLevel(int id)
	{
		if ( s_Instance != null )
		{
			if ( PlayerSessionManager.HasPendingData )
			{
				// While pending data exists, the chosen level is stored there for the player who
				// claims it later.
				PlayerSessionManager.SetPendingData( "LevelID", id );
			}
			else
			{
				PlayerSession player = PlayerSessionManager.GetPlayer( 0 );
				if ( player != null )
				{
					int maxLevelID = player.Data.GetInt( "MaxLevelID" );
					// MaxLevelID keeps the highest level reached: from 3, going to 5 stores 5,
					// while going to 2 leaves 5.
					maxLevelID = Mathf.Max( maxLevelID, id );
					
					player.Data.Set( "LevelID", id );
					player.Data.Set( "MaxLevelID", maxLevelID );
				}
			}
			
			s_Instance.SetCurrentLevelID( id );
			s_Instance.m_LevelRestart.Signal();			
			s_Instance.GotoLevelInternal( id );
		}
	}
	
	private void GotoLevelInternal(int id)
	{
		if ( m_Intro )
		{
			// Removes any intro still showing so it does not remain after the level changes.
			CorrectDestroy( m_Intro.gameObject );
			m_Intro = null;
		}

		StopListening();
		PlayerSessionManager.RemovePlayerJoinHandler( OnNewPlayer );
		BubblesGame.BubblesInstance.UnspawnAll();
		BubblesGame.BubblesInstance.CleanupLevel();
		
		AkSoundEngine.StopAll();
		
		// Unlike RestartLevel, no save is read and the launch commands are not reset, because the
		// level comes from id.
		SetupLaunchCommandsForLevelQithID( id );

		PauseManager.PauseGame( this );
		LaunchController.ExecuteLaunchCommands( OnLaunchComplete );
	}

	private void OnEnable()
	{
		if ( BootLoader.Booted )
		{
			// Before boot this component neither becomes the instance nor restarts a level.
			s_Instance = this; // become instance
			RestartLevel();
		}
	}

	private void OnDisable()
	{
		if ( s_Instance == this )
		{
			s_Instance = null; // release instance
		}
		StopListening();
	}
	
	void OnLaunchComplete()
	{	
		GameFlow.SignalEvent( "LevelLoaded", null );
		
		Singleton<ScreenOverlayManager>.Instance.FadeDuration = m_FadeDuration;

		// Players who are already present skip the menus and go straight back to waiting for joins
		// and events. After the credits, play always goes through HandleOverlay.
		m_ReturnPlayer = PlayerSessionManager.AnyPlayers;		
		PauseManager.UnPause( this );
		
		if ( m_ReturnPlayer && !m_AfterCredits )
		{
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			PlayerSessionManager.AddPlayerJoinHandler( OnNewPlayer );
			ListenForEvent( "LevelComplete", OnLevelCompleteEvent );
			ListenForEvent( "Restart", OnRestartEvent );
		}
		else
		{
			m_PlayInstance = BubblesGame.BubblesInstance.GetPlayInstance();
			StartCoroutine( HandleOverlay() );
		}
	}

	private void SetQuickBootID()
	{
		if ( LaunchController.QuickBoot )
		{
			string sceneName = string.Empty;
			DList<LaunchCommand> list = LaunchController.LaunchCommands;
			// The whole list is scanned and the last LoadScene wins. An empty or unknown name
			// gives -1 from IndexOf and leaves the id unchanged.
			for( LaunchCommand item = list.Root; item != null; item = item.Next )
			{
				Discord.Launch.LoadScene loadScene = item as Discord.Launch.LoadScene;
				if( loadScene != null )
				{
					sceneName = loadScene.SceneName;
				}
			}

			int id = Array.IndexOf( BubblesGame.BubblesInstance.m_LevelNames, sceneName );
			if( id != -1 )
			{
				SetCurrentLevelID( id );
			}
		}
	}
	
	private void ShowShortIntroSequance()
	{
		GameObject intro = transform.Instantiate( m_ShortIntroPrefab, Vector3.zero, default( Quaternion ) );
		intro.LocalizeMenu();
		// The short intro is placed at the current level's overview pose.
		intro.transform.position = BubblesGame.BubblesInstance.m_CurrentLevelOverviewPos.position;
		intro.transform.rotation = BubblesGame.BubblesInstance.m_CurrentLevelOverviewPos.rotation;
		
		m_Intro = intro.GetComponentInChildren<Animator>();
		m_IntroToggle = intro.GetComponentInChildren<ToggleScript>();
	}
	
	private void ShowIntroSequance()
	{
		GameObject intro = transform.Instantiate( m_GameIntroPrefab, Vector3.zero, default( Quaternion ) );
		intro.LocalizeMenu();
		m_Intro = intro.GetComponentInChildren<Animator>();
		m_IntroToggle = intro.GetComponentInChildren<ToggleScript>();
	}
	
	private void ShowOverlayOrMainMenu()
	{
		if( m_IsNewGame )
		{
			ShowMainMenu();
		}
		else
		{
			ShowOverlay();
		}
	}

	private void ShowOverlay()
	{
		GameObject overlay = transform.Instantiate( m_ScreenPrefab, Vector3.zero, default( Quaternion ) );
		overlay.LocalizeMenu();
		m_Overlay = overlay.GetComponentInChildren<Animator>();
	}

	private void ShowMainMenu()
	{
		GameObject mainMenu = transform.Instantiate( m_MainMenuPrefab, Vector3.zero, default( Quaternion ) );
		mainMenu.LocalizeMenu();
		m_Overlay = mainMenu.GetComponentInChildren<Animator>();
	}
	
	private IEnumerator HandleOverlay()
	{
		// Set by OnPlayerSearchStart before GotoLevel. After that reload, the intro and menus are
		// skipped and the game waits directly for a player to join.
		if ( m_SwitchLevelOnStartScreen )
		{
			m_SwitchLevelOnStartScreen = false;
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			PlayerSessionManager.AddPlayerJoinHandler( OnNewPlayer );
		}
		else if ( !m_ReturnPlayer || m_AfterCredits )
		{
			// The version label shows for 4 seconds from here.
			m_ShowVersionTime = Time.unscaledTime + 4.0f;
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			
			if( m_AfterCredits )
			{
				yield return ScreenOverlayManager.YieldUntilScreenFullyUncovered();
				ShowOverlayOrMainMenu();
			}
			else
			{
				if( m_GameIntroPrefab && m_ShortIntroPrefab && !LaunchController.QuickBoot )
				{		
					yield return ScreenOverlayManager.YieldUntilScreenPartiallyUncovered();
					// only play the intro animation when playing on level zero
					if( CurrentLevelID == 0 )
					{
						ShowIntroSequance();
					}
					else
					{
						ShowShortIntroSequance();
					}
					while( !m_IntroToggle.m_State ) yield return null;
				}
				else
				{
					yield return ScreenOverlayManager.YieldUntilScreenFullyUncovered();
				}
				
				ShowOverlayOrMainMenu();
			}

			// LevelSelected is registered only on this menu path, and that is how
			// OnPlayerSearchStart gets called.
			ListenForEvent( "LevelSelected", OnPlayerSearchStart );
			m_AfterCredits = false;
		}
		else
		{
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			PlayerSessionManager.AddPlayerJoinHandler( OnNewPlayer );
		}

		// Also listen for level completion
		ListenForEvent( "LevelComplete", OnLevelCompleteEvent );
		ListenForEvent( "Restart", OnRestartEvent );
	}
	
	private void OnNewPlayer( PlayerSession player )
	{
		StartCoroutine( HandleNewPlayer( player ) );
	}
	
	private IEnumerator HandleNewPlayer( PlayerSession player )
	{
		if ( m_Overlay )
		{
			// Hide starts the overlay's exit animation; the object itself is destroyed after the
			// camera switch below.
			m_Overlay.SetBool( "Hide", true );
		}
		
		// Pending data is claimed before saving so the save includes it.
		PlayerSessionManager.ClaimPendingDataAndPrefs( player );
		
		player.Save();

		// Music starts on normal levels and is stopped on the bonus level.
		if( Singleton<MusicSync>.Exists && !IsBonusLevel )
		{
			Singleton<MusicSync>.Instance.StartGame();
		}

		if( Singleton<MusicSync>.Exists && IsBonusLevel )
		{
			Singleton<MusicSync>.Instance.StopMusic();
		}

		m_LevelStart.Signal();
		
		m_PlayInstance = BubblesGame.BubblesInstance.GetPlayInstance();
		
		player.Data.ClearTemporaryStatuses();
		
		PlayerSessionManager.SplitScreenToMatchPlayerCount();
		
		yield return ScreenOverlayManager.YieldUntilScreenPartiallyUncovered();
			
		GameFlow.SignalEvent( "PlayerCreated", null );

		yield return YieldUtils.Seconds( 2.0f );

		// Movement stays blocked during the spawn and camera blend, and is released 2 seconds
		// after play starts.
		InputSystem.Filter.BlockFilter( "move" );

		m_PlayInstance.SpawnBubbleAvatar();

		while( !m_PlayInstance.CanSwitchToPlayCamera() ) yield return null;
		m_PlayInstance.SwitchToPlayCamera();

		if ( m_Overlay )
		{
			CorrectDestroy( m_Overlay.gameObject );
			m_Overlay = null;
		}

		if ( m_Intro )
		{
			CorrectDestroy( m_Intro.gameObject );
			m_Intro = null;
		}

		m_PlayStart.Signal();
		
		yield return YieldUtils.Seconds( 2.0f );

		InputSystem.Filter.UnblockFilter( "move" );
	}

	private IEnumerator HandleLevelComplete( PlayerSession player )
	{
		// Snapshots the running bubble count as the final count before the win menu reads it.
		player.Data.Set( "FinalBubbleCount", player.Data.GetInt( "CurrentBubbleCount" ) );
		player.Data.UpgradeLimboStatuses();
		
		// Restart is listened for again because OnLevelCompleteEvent stopped all listeners, so the
		// win menu can still restart.
		ListenForEvent( "Restart", OnRestartEvent );
		
		yield return YieldUtils.Seconds( 0.2f );

		MenuManager.OpenPlayerMenu( m_WinMenuPrefab, player, MenuOpenBehavior.replaceAll );
	}

	private void OnLevelCompleteEvent( UnityEngine.Object context )
	{
		m_LevelComplete.Signal();
		// Removing handlers and listeners first stops a second completion or a late join from
		// running during the win sequence.
		PlayerSessionManager.RemovePlayerJoinHandler( OnNewPlayer );
		StopListening();
		
		PlayerSession player = PlayerSessionManager.GetPlayerFromContext( context, false );
		// If no player matches the context, only the signal fires and the level stays spawned.
		if ( player )
		{
			BubblesGame.BubblesInstance.UnspawnAll();			
			StartCoroutine( HandleLevelComplete( player ) );
		}
	}

	private void OnPlayerSearchStart( UnityEngine.Object context )
	{
		LevelMessage message = context as LevelMessage;
		// Choosing a different level reloads it, with the flag set so that HandleOverlay skips the
		// menus. Choosing the current level only enables joining.
		if ( message.m_LevelID != m_CurrentLevelID )
		{
			m_SwitchLevelOnStartScreen = true;
			GotoLevel( message.m_LevelID );
		}
		else
		{
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			PlayerSessionManager.AddPlayerJoinHandler( OnNewPlayer );
		}
	}

	private void OnRestartEvent( UnityEngine.Object context )
	{
		m_LevelRestart.Signal();
		RestartLevel();
	}
	
	private void OnGUI()
	{
		if ( m_ShowVersionTime > Time.unscaledTime )
		{
			if ( m_Font == null )
			{
				m_Font = UnityEngine.Resources.Load<Font>( "block" );
				m_VerStyle = new GUIStyle();
				// Works out to white at 0.25 alpha.
				m_VerStyle.normal.textColor = new Color( 1, 1, 1, ( 0xff * 0.25f ) / 0xff );
				m_VerStyle.font = m_Font;
				m_VerStyle.fontSize = 24;
			}

			// The label is drawn at the bottom-left, 25 pixels above the screen's lower edge.
			Rect r = new Rect( 5, UnityEngine.Screen.height - 25, 600, 100 );
			GUI.Label( r, "CL." + VersionInfo.ChangeListNumber, m_VerStyle );
		}
	}

	/// <summary>
	/// The one enabled PlayState that the static members act on; it is set in OnEnable after boot
	/// and cleared in OnDisable.
	/// </summary>
	private static PlayState s_Instance = null;
}
