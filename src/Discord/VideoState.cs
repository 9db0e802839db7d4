/*
 * Game state that plays a video by loading a scene additively and finishes when a "VideoEnded"
 * game flow event arrives. When the controller disables the state, the scene is unloaded if it is
 * loaded. An empty scene name makes both steps do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Discord
{
	public class VideoState : GameState
	{
		public string m_SceneToLoad = string.Empty;
	
		// Functions

		public override void OnBoot()
		{
			SetAsTriggeredByFinish();
		}
		
		private void OnEnable()
		{
			// Unlike the other states here, this runs without checking BootLoader.Booted.
			if ( string.IsNullOrEmpty( m_SceneToLoad ) == false )
			{
				ListenForEvent( "VideoEnded", Finish );
				SceneManager.LoadSceneAsync( m_SceneToLoad, LoadSceneMode.Additive );
			}
		}

		private void OnDisable()
		{
			if ( string.IsNullOrEmpty( m_SceneToLoad ) == false )
			{
				Scene scene = SceneManager.GetSceneByName( m_SceneToLoad );
				// IsValid skips the unload when the scene is not loaded yet or is already gone.
				if ( scene.IsValid() == true )
				{
					SceneManager.UnloadSceneAsync( m_SceneToLoad );
				}
			}
		}
	}
}
