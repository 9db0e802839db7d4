/*
 * Loads a named scene through SceneLoader as a launch command and, once the load callback fires,
 * optionally makes it active and finishes so the launch queue moves on.
 */
using UnityEngine.SceneManagement;

namespace Discord.Launch
{
	public class LoadScene : LaunchCommand
	{
		public LoadScene(string name)
		{
			m_SceneName = name;
			m_Additive = true;
			m_SetAsActiveScene = true;
		}

		public LoadScene(string name, bool setAsActiveScene, bool additive)
		{
			m_SceneName = name;
			m_Additive = additive;
			m_SetAsActiveScene = setAsActiveScene;
		}

		public string SceneName
		{
			get
			{
				return m_SceneName;
			}
		}

		public override void Start()
		{
			SceneLoader.Load(m_SceneName, m_Additive, new VoidDelegate(OnSceneLoaded));
		}

		public void OnSceneLoaded()
		{
			// Finish runs even when the scene isn't found by name, so a failed lookup never stalls
			// the queue.
			if(m_SetAsActiveScene)
			{
				Scene scene = SceneManager.GetSceneByName(m_SceneName);
				if (scene.IsValid())
				{
					SceneManager.SetActiveScene(scene);
				}
			}

			Finish();
		}
		
		private string m_SceneName;
		private bool m_SetAsActiveScene;
		private bool m_Additive = true;
	}
}
