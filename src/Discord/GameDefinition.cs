/*
 * Holds game-specific settings on a singleton component: the loading-screen prefab, the local
 * player limit, how the game-flow controller is found, and default preference values. The init
 * methods are virtual so a subclass can seed different defaults. The app-level method fills shared
 * preferences, and the player-level method fills each session's own preferences.
 */
using UnityEngine;


namespace Discord
{
    /// <summary>
    /// The central class for defining game specifc
    /// interactions with middle-ware.
    /// </summary>
    [AddComponentMenu("Discord/Expected Objects/Game Definition")]
    public class GameDefinition : Singleton<GameDefinition>
    {
        /// <summary>
        /// The Loading Screen asset is the template this game uses
        /// to signal that the game is loading.
        /// </summary>
        public GameObject m_LoadingScreenPrefab;
        
        /// <summary>
        /// Maximum local players
        /// </summary>
        public int m_MaxLocalPlayers = 1;

        public virtual GameFlow GetGameFlowController()
        {
            // Searches this object and its children and returns the first GameFlow found, or null
            // when there is none.
            return GetComponentInChildren<GameFlow>();
        }

        // Called at the start of an app
        public virtual void InitGamePreferences(PlayerData prefs)
        {
            // Both volumes default to 5, while fullscreen and resolution take whatever the screen
            // reports when this runs.
            prefs.Set("musicVolume", 5);
            prefs.Set("sfxVolume", 5);
            prefs.Set("fullscreen", Screen.fullScreen);
            prefs.Set("screenResX", Screen.width); // Doesn't work so well since it changes on startup
            prefs.Set("screenResY", Screen.height);
        }

        // Called at the start of a play session
        public virtual void InitPlayerSpecificPreferences(PlayerSession player)
        {
            // Both camera axes start uninverted for every new session.
            player.Prefs.Set("invertCameraX", false);
            player.Prefs.Set("invertCameraY", false);
        }
    }
}
