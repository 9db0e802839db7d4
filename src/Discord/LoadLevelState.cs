/*
 * Two states that load a scene. RequestLevelState only queues a LoadScene launch command and
 * finishes at once, so the load happens when the launch commands are later run, for example by
 * LaunchHandlingState. LoadLevelState holds a screen overlay while SceneLoader loads the scene,
 * optionally makes that scene active, and finishes from the load callback; the overlay is released
 * when the controller disables the state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RequestLevelState : Discord.GameState
{
	public string m_LevelName;
	public bool m_Additive;
	public bool m_SetAsActiveScene = true;

	// Functions

	public override void OnBoot()
	{
		SetAsTriggeredByFinish();
	}
	
	private void OnEnable()
	{
		if ( Discord.BootLoader.Booted == true )
		{
			Discord.LaunchController.AddLaunchCommand( new Discord.Launch.LoadScene( m_LevelName, m_SetAsActiveScene, m_Additive ) );
			// Finishing right after queuing means the next state starts before the scene has
			// loaded.
			Finish();
		}
	}
}

namespace Discord
{
	public class LoadLevelState : GameState
	{
		public string m_SceneToLoad;
		public bool m_SetAsActiveScene = true;
		public bool m_LoadAdditive = true;
	
		// Functions

		public override void OnBoot()
		{
			SetAsTriggeredByFinish();
		}
		
		private void OnEnable()
		{
			if ( BootLoader.Booted == true )
			{
				ScreenOverlayManager.RequestOverlay( this );

				if ( string.IsNullOrEmpty( m_SceneToLoad ) == false )
				{
					SceneLoader.Load( m_SceneToLoad, m_LoadAdditive, OnSceneLoaded );
				}
			}
		}

		private void OnDisable()
		{
			if ( BootLoader.Booted == true )
			{
				ScreenOverlayManager.ReleaseOverlay( this );
			}
		}

		private void OnSceneLoaded()
		{
			if ( m_SetAsActiveScene == true )
			{
				Scene load = SceneManager.GetSceneByName( m_SceneToLoad );
				// If no loaded scene has that name, the active scene is left as it is, but the
				// state still finishes.
				if ( load.IsValid() == true )
				{
					SceneManager.SetActiveScene( load );
				}
			}

			Finish();
		}
	}
}
