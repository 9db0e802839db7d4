using Discord;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/*
 *  Game specific class derived from GameDefinition
 *  
 *  This class is responsible for defining game specific data/behavior and handling details that are
 *  relevant to the top level of your game.
 */
public class BubblesGame : GameDefinition {
	//	Game specific data
    public static BubblesGame BubblesInstance { get { return Singleton<GameDefinition>.Instance as BubblesGame; } }
		
	/**********************************/
	
	public GameObject m_PlayCameraController;			//	Reference to gameplay cam controller prefab
	public GameObject m_OverviewCameraController;		//	Reference to camera overview controller prefab
	public bool m_AllowGameSaveInEditor = true;			//	Allow the game to save in the editor without a quickboot scene
	public GameObject m_AvatarPrefab;					//	Avatar prefab
	public GameObject m_ViewPrefab;						//	View prefab
	public GameObject m_PauseMenuPrefab;				//	Pause Menu prefab
	
	public string[] m_LevelNames;						//	List of all game level names
	public string m_CreditsLevelName = "Credits";		//	Credits level name
	
	// Stores the current levelFadeDuration overview gameobject
	// we default it to the starting point, because it should always exist on level transitions
	[HideInInspector]
	public Transform m_CurrentLevelOverviewPos = null;
	
	public int m_MaxLevelNumber = 1;					//	Number of levels used to setup your game and validate that settings don't change. 
	public int m_BonusLevelNumber = 4;
	public int m_MaxPublicBuildLevelNumber = 1;            //  Used to determine what level to quit the game out on in a public build

	private bool m_HandledQuickBoot = false;				//	Whether the quickboot launch commands were already handled
	private string m_ExpectedLevelName = string.Empty;	//	Name of the level the game is expected to launch into

	//  Override this function to load any game-wide preferences
    public override void InitGamePreferences( PlayerData prefs )
    {
    }
		
	//	Used to initialize any player specific preference settings
	//
    public override void InitPlayerSpecificPreferences(PlayerSession player)
    {
		// Only the Contains checks read this object directly. Every Get and Set below goes through
		// player 0 or the pending prefs, not necessarily this player.
		PlayerData data = player.Prefs;

		//	Music setting
        if (!data.ContainsFloat("musicVolume"))
        {
            SetPlayerPrefsValue("musicVolume", 1.0f);
        }

		//	Video settings
        if (!data.ContainsBool("vSync"))
        {
            SetPlayerPrefsValue("vSync", false );
        }

        if (!data.ContainsInt("screenResX"))
        {
            // The current screen size becomes the stored default, so a first run keeps the present
            // resolution.
            SetPlayerPrefsValue("screenResX", Screen.width );

        }
        if (!data.ContainsInt("screenResY"))
        {
            SetPlayerPrefsValue("screenResY", Screen.height );
        }

		//	Apply Music/SFX settings
        float musicVol = GetPlayerPrefsFloat( "musicVolume" );        
        // The volume is applied after the default is written, so a first run gets 1.0.
        AkSoundEngine.SetRTPCValue( "UserControlVolume", musicVol);

		//	Apply Video Settings
        bool vsync = GetPlayerPrefsBool("vSync");
        QualitySettings.vSyncCount = (vsync ? 1 : 0);
                    
        int resx = GetPlayerPrefsInt("screenResX");
        int resy = GetPlayerPrefsInt("screenResY");
        // Keeps the current full screen state and only changes the resolution.
        DiscordUtils.SetFullScreenFixedRes(resx, resy, Screen.fullScreen );

		//	Control Settings
        if (!data.ContainsBool("invertCameraY"))
        {
            SetPlayerPrefsValue("invertCameraY", false);
        }
        if (!data.ContainsFloat("cameraSensitivityX"))
        {
            SetPlayerPrefsValue("cameraSensitivityX", 1.0f);
        }
        if (!data.ContainsFloat("cameraSensitivityY"))
        {
            SetPlayerPrefsValue("cameraSensitivityY", 1.0f);
        }

		//	Extra Settings
        ExtrasManager.EnableAll();
		// The count is read once, so categories added during the loop are not visited.
		int count = ExtrasManager.Categories.Count;
		for (int i = 0; i < count ; i++)
		{
			string category = ExtrasManager.Categories[i];
			// A category is reset when it has no stored choice or when the stored choice names a
			// status the player does not hold in their data, so a selection that is no longer
			// owned falls back to the default.
			if (!data.ContainsString( category ) || !GetPlayerStatus( GetPlayerPrefsString( category ) ) )
			{
				// The default value is built from the category name, so a category "Hats" stores
				// "Default Hats"; the extras code must accept that exact string.
				SetPlayerPrefsValue( category, "Default " + category );
			}
		}
		// Applied only after every category holds a value, so ExtrasManager never sees a missing
		// entry.
		ExtrasManager.ApplyExtras();
	}
	
	/**************************************************/
	
	//	Play Instance access points
    private PlayInstance m_GlobalInstance = null;
    private Dictionary<int, PlayInstance> m_PlayInstances = new Dictionary<int, PlayInstance>();

	//	Get the per player game instance object
    private PlayInstance GetGlobalPlayInstance()
    {
        if (m_GlobalInstance == null)
        {
            string playerName = "GlobalIPlayInstance";
			GameObject child = CheckForOrAddChild( gameObject, playerName );
            // The child is named differently from player children, so GetPlayInstance's name
            // lookup never picks it up before it is assigned.
            m_GlobalInstance = CheckForOrAddComponent<PlayInstance>( child, true );
        }
        return m_GlobalInstance;
    }
	
	private bool GlobalPlayInstanceExists()
	{
		return m_GlobalInstance != null;
	}


	//	Assigns the global play instance to a given player.  The global play instance will be null until assigned.
	//	You should be careful to ensure that the global play instance is in a state that can support being handed over to a player.
	//	This is typically used for scene preloading such that an objects 'Awake' event can in turn load other game objects into the scene.
	//	Once a scene is to be brought to life and made visible to the player, this method needs to be called to assign the instance to
	//	the player.
	private void AssignGlobalPlayInstance( PlayerSession player )
	{
		if ( m_GlobalInstance != null )
		{
			string playerName = "Player " + player.PlayerID;
			m_GlobalInstance.gameObject.name = playerName;
			player.AssignGameObject( m_GlobalInstance.gameObject );
            // This throws if the player already has an entry, so it must only be called when no
            // instance is registered for this player ID.
            m_PlayInstances.Add(player.PlayerID, m_GlobalInstance);
			// Cleared so that a later GetGlobalPlayInstance call builds a new object instead of
			// handing out the one now owned by the player.
			m_GlobalInstance = null;
		}
	}


	//	Get a specific player's game instance object
    private PlayInstance GetPlayInstance(PlayerSession player, bool addIfMissing = false )
    {
        PlayInstance instance = null;

		//	Check the local list of player instances for an instance object that was previously claimed by the player
        if ( m_PlayInstances.TryGetValue(player.PlayerID, out instance) ) {
            if ( instance == null ) {
                m_PlayInstances.Remove(player.PlayerID);
            }
            else {
                return instance;
            }
        }
		
		string playerNameString = "Player " + player.PlayerID;

		//	If the player had an assigned player instance then one will be returned, otherwise it'll be created if
		//	requested
        if (addIfMissing)
        {
            GameObject child = CheckForOrAddChild(gameObject, playerNameString);
            instance = CheckForOrAddComponent<PlayInstance>(child, true );
            // Dictionary.Add throws on a duplicate key. Reaching here means any earlier entry for
            // this ID was either absent or has just been removed.
            m_PlayInstances.Add(player.PlayerID, instance );
			return instance;
        }
        else
        {
            GameObject child = GetChildGameObject( playerNameString );
            if ( child )
            {
                PlayInstance playInstance = child.GetComponent<PlayInstance>();
                // This reuses the component on an existing "Player N" child left from an earlier
                // session, or adds one if the child has none.
                instance = CheckForOrAddComponent<PlayInstance>( child, true );
                m_PlayInstances.Add( player.PlayerID, instance );
				return instance;
            }
            return null;
        }
    }

    public PlayInstance GetPlayInstance()
    {
        if (PlayerSessionManager.AnyPlayers)
        {
            PlayerSession player = PlayerSessionManager.GetPlayer(0);
			// The global instance is handed to player 0 before the lookup, so the preloaded object
			// is claimed instead of a second child being created.
			if ( m_GlobalInstance != null )
			{
				AssignGlobalPlayInstance( player );
			}
            return GetPlayInstance(player, true);
        }
        else
        {
            return GetGlobalPlayInstance();
        }
    }

    public void UnspawnAll()
    {
        foreach (var inst in m_PlayInstances)
        {
            inst.Value.Unspawn();
			// Destroys the PlayInstance component only. The "Player N" child GameObject stays, and
			// GetPlayInstance will find it by name and add a new component.
			Destroy( inst.Value );
        }
        m_PlayInstances.Clear();
    }

	public void CleanupLevel()
	{
		// Finds only active pooled objects. Inactive ones are assumed to be in the pool already.
		ObjectPoolMarker[] poolObjects = FindObjectsOfType( typeof( ObjectPoolMarker ) ) as ObjectPoolMarker[];
		foreach ( ObjectPoolMarker poolObject in poolObjects )
		{
			poolObject.ReturnToPool();
		}
	}
	
    public MenuHandler OpenScreenPrompt(UnityEngine.Object context, GameObject prefab, string closeEvent)
    {
        PlayerSession player = PlayerSessionManager.GetPlayerFromContext(context, true);
        if (player != null)
        {
            return MenuManager.OpenPlayerMenu(prefab, player, MenuOpenBehavior.addToCurrentLayer);
        }
        return null;
    }	
	
	//	Level name helpers
	public static string GetLevelName( int id )
	{
		// The bonus level is checked first, so its index is accepted even when it lies above
		// MaxLevelNumber. For example, with bonus 4 and public max 1, id 4 returns
		// m_LevelNames[4].
		if (id == BubblesInstance.m_BonusLevelNumber)
		{
			return BubblesInstance.m_LevelNames[BubblesInstance.m_BonusLevelNumber];
		}
		else if (id >= 0 && id <= MaxLevelNumber)
		{
            return BubblesInstance.m_LevelNames[id];
		}
		
		return BubblesInstance.m_CreditsLevelName;
	}

	public static int GetLevelID( string name )
	{
        for (int i = 0, count = BubblesInstance.m_LevelNames.Length; i < count; i++)
		{
			if ( BubblesInstance.m_LevelNames[i].Equals( name ) )
			{
				return i;
			}
		}
		// An unknown name maps to level 0, so a quickboot into a scene not in m_LevelNames starts
		// progress at the first level.
		return 0;
	}

    public static int MaxLevelNumber
    {
        // Returns the public build limit, which can differ from m_MaxLevelNumber used by
        // progression.
        get { return BubblesInstance.m_MaxPublicBuildLevelNumber; }
    }

    public static void SetPlayerDataValue(string name, bool val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            // Pending values gathered before any player existed are moved onto player 0 before the
            // first read or write, so pending and player values never both hold live state.
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.Set(name, val);
        }
        else
        {
            PlayerSessionManager.SetPendingData(name, val);
        }
    }

    public static void SetPlayerDataValue(string name, int val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.Set(name, val);
        }
        else
        {
            PlayerSessionManager.SetPendingData(name, val);
        }
    }

    public static void SetPlayerDataValue(string name, float val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.Set(name, val);
        }
        else
        {
            PlayerSessionManager.SetPendingData(name, val);
        }
    }

    public static void SetPlayerDataValue(string name, string val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.Set(name, val);
        }
        else
        {
            PlayerSessionManager.SetPendingData(name, val);
        }
    }

    public static bool GetPlayerDataBool(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Data.GetBool(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingDataBool(name);
        }
    }

    public static int GetPlayerDataInt(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Data.GetInt(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingDataInt(name);
        }
    }

    public static string GetPlayerDataString(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Data.GetString(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingDataString(name);
        }
    }

    public static float GetPlayerDataFloat(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Data.GetFloat(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingDataFloat(name);
        }
    }

    public static void SetPlayerPrefsValue(string name, bool val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            // Preference accessors test HasPendingPrefs, while data accessors test HasPendingData.
            // Either test claims both sets together.
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Prefs.Set(name, val);
        }
        else {
            PlayerSessionManager.SetPendingPrefs(name, val);
        }
    }

    public static void SetPlayerPrefsValue(string name, int val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Prefs.Set(name, val);
        }
        else {
            PlayerSessionManager.SetPendingPrefs(name, val);
        }
    }

    public static void SetPlayerPrefsValue(string name, float val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Prefs.Set(name, val);
        }
        else {
            PlayerSessionManager.SetPendingPrefs(name, val);
        }
    }

    public static void SetPlayerPrefsValue(string name, string val)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Prefs.Set(name, val);
        }
        else {
            PlayerSessionManager.SetPendingPrefs(name, val);
        }
    }

    public static bool GetPlayerPrefsBool(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Prefs.GetBool(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingPrefsBool(name);
        }
    }

    public static int GetPlayerPrefsInt(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Prefs.GetInt(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingPrefsInt(name);
        }
    }

    public static string GetPlayerPrefsString(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Prefs.GetString(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingPrefsString(name);
        }
    }

    public static float GetPlayerPrefsFloat(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingPrefs)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Prefs.GetFloat(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingPrefsFloat(name);
        }
    }

    public static bool GetPlayerStatus(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            return player.Data.HasStatus(name);
        }
        else
        {
            return PlayerSessionManager.GetPendingStatus(name);
        }
    }

    public static void AddPlayerStatus(string name, PlayerData.StatusLifetime lifetime = PlayerData.StatusLifetime.Eternity)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.AddStatus(name, lifetime);
        }
        else
        {
            PlayerSessionManager.AddPendingStatus(name, lifetime);
        }
    }

    public static void RemovePlayerStatus(string name)
    {
        PlayerSession player = null;
        if (PlayerSessionManager.AnyPlayers)
        {
            player = PlayerSessionManager.GetPlayer(0);
        }

        if (player != null)
        {
            if (PlayerSessionManager.HasPendingData)
            {
                PlayerSessionManager.ClaimPendingDataAndPrefs(player);
            }
            player.Data.RemoveStatus(name);
        }
        else
        {
            PlayerSessionManager.RemovePendingStatus(name);
        }
    }

	
	//	File io helpers, slots look to be consecutive from 0 to 20, and we're
	//	maintaining compatibility with preferences and data from Early Access, so
	//	we use 1 and 2
	static bool Load(int slot, string name, PlayerData target)
	{
		return Singleton<UPlay>.Instance.LoadGame(slot, target); // returns true if the player has ever played
	}

	static void Save(int slot, string name, PlayerData target)
	{
		// Empty containers are never written, so a cleared profile does not overwrite the slot on
		// disk.
		if (!target.IsEmpty)
		{
            Singleton<UPlay>.Instance.SaveGame(slot, target);
		}
	}
	
	/**********************************/
	
	//	Player data get/set values
	public static bool LoadPlayerData()
	{
		bool hasPlayedBefore = false;
		
		if ( PlayerSessionManager.AnyPlayers )
		{
			PlayerSession player = PlayerSessionManager.GetPlayer( 0 );
            if (PlayerSessionManager.HasPendingData || PlayerSessionManager.HasPendingPrefs)
            {
				// When pending data exists, the return value only says whether there was pending
				// data; slots 1 and 2 are not read in this branch.
				hasPlayedBefore = PlayerSessionManager.HasPendingData;
				PlayerSessionManager.ClaimPendingDataAndPrefs( player );
			}
			else
			{
				Load(1, "PlayerPreferences", player.Prefs);
				// The return value of the data slot load becomes the return value of this method.
				// The preferences slot result is ignored.
				hasPlayedBefore = Load(2, "PlayerData", player.Data);
			}
		}
		else
		{
            // Pending containers are prepared before loading, because with no player the loads
            // write into PendingPrefs and PendingData.
            Singleton<PlayerSessionManager>.Instance.PreparePendingPlayerData();
            Load(1, "PlayerPreferences", PlayerSessionManager.PendingPrefs);
            hasPlayedBefore = Load(2, "PlayerData", PlayerSessionManager.PendingData);
		}

		//	Clear's whether we are 'new' or not - done here because starting
		//	new requires loading the player profile file first to check if its a new game or not!
		SetPlayerDataValue("IsNewGame", !hasPlayedBefore);
        // Written on every load, so a saved file always records the changelist of the build that
        // last loaded it.
        SetPlayerDataValue("GameVersion", "CL." + VersionInfo.ChangeListNumber);
		
		return hasPlayedBefore;
	}


    //
    //  NOTE:  This method is part of the population to TESTENV and above process and
    //  should be used so that automated areas of the game can handle things that are different
    //  between the global populations.
    public static void SetupLaunchCommands()
    {
        // Runs at most once per instance. Later calls take the normal path and rebuild the launch
        // command from the saved LevelID.
        if (LaunchController.QuickBoot && !BubblesInstance.m_HandledQuickBoot )
        {
            BubblesInstance.m_HandledQuickBoot = true;
            // Launch commands are reset before Root is read. The scene name is taken from
            // QuickBootCommands.
            LaunchController.ResetLaunchCommands();
            
            // If the root command is not a LoadScene, the name left over from earlier is used, and
            // an empty name maps to level 0.
            Discord.Launch.LoadScene sceneCommand = LaunchController.QuickBootCommands.Root as Discord.Launch.LoadScene;
            if (sceneCommand != null)
            {
                BubblesInstance.m_ExpectedLevelName = sceneCommand.SceneName;
            }

            int newLevelNumber = GetLevelID(BubblesInstance.m_ExpectedLevelName);

            //  Clear play through stuff in a quickboot configuration - This prevent's testers from
            //  altering the for-realsies stats for their file.
            SetPlayerDataValue("FinishedGame", false);
            SetPlayerDataValue("FinishedAnyLevel", false);
            SetPlayerDataValue("IsNewGame", false);
            SetPlayerDataValue("LevelID", newLevelNumber);
        }
        else
        {
            // A new game forces LevelID to 0 before it is read below, so the first scene is always
            // the first level.
            if (GetPlayerDataBool("IsNewGame"))
            {
                SetPlayerDataValue("FinishedGame", false);
                SetPlayerDataValue("FinishedAnyLevel", false);
                SetPlayerDataValue("LevelID", 0);
                SetPlayerDataValue("IsNewGame", true);
            }

            int newLevelNumber = GetPlayerDataInt("LevelID");
            BubblesInstance.m_ExpectedLevelName = GetLevelName(newLevelNumber);
            LaunchController.ClearLaunchCommands();
            // Any existing launch commands are cleared first, so exactly one LoadScene is queued.
            LaunchController.AddLaunchCommand(new Discord.Launch.LoadScene(BubblesInstance.m_ExpectedLevelName, true, false));
        }
    }
	
    public void SetProgressDataForNextLevel()
    {
        int currentLevel = GetPlayerDataInt("LevelID");
		SetPlayerDataValue( "IsNewGame", false );
		
		// Progression is reported with the level just finished, before LevelID changes.
		Singleton<DNA>.Instance.SendPlayerProgression(currentLevel);
		
		// The bonus level is terminal. Finishing it keeps LevelID on the bonus level.
		if ( currentLevel == BubblesInstance.m_BonusLevelNumber )
		{
			SetPlayerDataValue("LevelID", BubblesInstance.m_BonusLevelNumber);
		}
		else if ( currentLevel == BubblesInstance.m_MaxLevelNumber )
		{
			SetPlayerDataValue("LevelID", BubblesInstance.m_BonusLevelNumber);
			SetPlayerDataValue("FinishedGame", true);
			SetPlayerDataValue("FinishedAnyLevel", true);
		}
		else
		{
			// For example, finishing level 2 sets LevelID 3 and raises MaxLevelID to 3 unless it
			// is already higher. MaxLevelID never decreases here.
			int newLevelNumber = currentLevel + 1;
			SetPlayerDataValue("LevelID", newLevelNumber);
			int maxLevel = GetPlayerDataInt("MaxLevelID");
			SetPlayerDataValue("MaxLevelID", Mathf.Max(newLevelNumber, maxLevel));
			SetPlayerDataValue("FinishedAnyLevel", true);
        }        
     }

    public void SetProgressDataForBonusLevel()
    {
        SetPlayerDataValue("LevelID", BubblesInstance.m_BonusLevelNumber);
        SetPlayerDataValue("FinishedGame", true);
        SetPlayerDataValue("FinishedAnyLevel", true);
        SetPlayerDataValue("IsNewGame", false);
	}
	
    public void SaveGame()
    {
        // In the editor, saving happens only when it is allowed, so editor play sessions do not
        // overwrite real save files.
        if (Application.isEditor && !BubblesInstance.m_AllowGameSaveInEditor)
        {
            return;
        }

        if (PlayerSessionManager.AnyPlayers)
        {
            PlayerSession player = PlayerSessionManager.GetPlayer(0);
            Save(1, "PlayerPreferences", player.Prefs);
            Save(2, "PlayerData", player.Data);
        }
        else
        {
            Save(1, "PlayerPreferences", PlayerSessionManager.PendingPrefs);
            Save(2, "PlayerData", PlayerSessionManager.PendingData);
        }
    }

    public void RemoveSaveData()
    {
        if (PlayerSessionManager.AnyPlayers)
        {
            PlayerSession player = PlayerSessionManager.GetPlayer(0);
            // This clears memory only. The files on disk stay until the next save, and Save skips
            // empty containers.
            player.Prefs.Clear();
            player.Data.Clear();
        }
        else
        {
            PlayerSessionManager.PendingPrefs.Clear();
            PlayerSessionManager.PendingData.Clear();
        }
    }
	
	/**********************************/
	
	//	Save data when the application quits
	public void OnApplicationQuit()
	{
		// The save is issued before the flush, so the queued write is included in the flushed
		// work.
		SaveGame();
        if (!Application.isEditor)
        {
            Singleton<UPlay>.Instance.FlushPendingFileWork();   // Sometimes the OS can close before save request is completed
        }
	}
	
	//	Ensure mouse/keyboard mode where neither device has ever been accessed.  This needs to occur in the menu
	//	when there are no player sessions and no input controls.
	public static void PokeMouseKeyMode()
	{
        BubblesInstance.StartCoroutine( BubblesInstance.PokeMouseKeyModeInternal() );
	}
	
	System.Collections.IEnumerator PokeMouseKeyModeInternal()
	{
		// Only runs with no player sessions. Otherwise the coroutine ends at once and leaves the
		// device mode untouched.
		if (!PlayerSessionManager.AnyPlayers)
		{
			Singleton<InputSystem>.Instance.m_CheckForNewDevice = true;
			InputSystem.AssumeMouseKeyboardDevice(true);
			// The assumed device is kept for three frames so that polling can detect mouse and
			// keyboard before the assumption is dropped.
			yield return null;						// Must wait one frame for mouse/keyboard polling to actually occur
			yield return null;						// Or two frames when on different machines!
			yield return null;						// Just in case!
			InputSystem.AssumeMouseKeyboardDevice(false);
		}
	}

    #region "Console Commands"

	[CommandLine( "AddGameCompleteData", "inject 'FinishedGame' into the player save data" )]
	public static void AddGameCompleteData()
	{
        SetPlayerDataValue("FinishedGame", true);
        SetPlayerDataValue("FinishedAnyLevel", true);
        SetPlayerDataValue("IsNewGame", false);
        // Sets MaxLevelID to the progression limit, not the public build limit.
        SetPlayerDataValue("MaxLevelID", BubblesInstance.m_MaxLevelNumber);
    }
	
	[CommandLine( "SaveGame", "force the save file to be generated from current state" )]
	public static void SaveGameDataDbg()
	{
        BubblesInstance.SaveGame();
	}
	
	[CommandLine( "RemoveSaves", "remove the save data - Only works on UPLAY" )]
	public static void RemoveSaveGameDataDbg()
	{
        BubblesInstance.RemoveSaveData();
        // Slots match the ones used by Save and Load. The in-memory data is cleared first so a
        // later SaveGame does not rewrite them.
        Singleton<UPlay>.Instance.RemoveSave(1);
        Singleton<UPlay>.Instance.RemoveSave(2);
    }

    #endregion
}
