/*
 * Queues scene loads as pooled jobs and drains them in one coroutine that first covers the screen
 * with an overlay and pauses the game. Each loaded scene has its nested prefabs built, then its
 * mesh combiners built, then post-load handlers run on its root objects before the job's own
 * callback fires. Once the queue is empty, the global OnAllScenesLoaded callbacks run. Any loads
 * they queue are handled in the same pass before the overlay is released and the game unpaused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Discord
{
	/// <summary>
	/// Complete clears the callback after calling it, so a pooled job reused later cannot fire an
	/// old callback.
	/// </summary>
	public class SceneLoaderJob : DListNode<SceneLoaderJob>
	{
		public string					m_SceneName;
		public VoidDelegate				m_OnSceneLoaded;
		public LoadSceneMode			m_LoadMode = LoadSceneMode.Additive;

		public void Complete()
		{
			if ( m_OnSceneLoaded != null ) m_OnSceneLoaded();
			m_OnSceneLoaded = null;
		}
	}

	public class SceneLoader : DiscordSystem<SceneLoader>
	{
		/// <summary>
		/// True from the first queued load until the coroutine finishes. It decides whether
		/// LoadInternal starts a coroutine and whether CallOnSceneLoaded defers the call.
		/// </summary>
		private bool	m_Loading;

		public static	VoidDelegate		OnAllScenesLoaded = null;
		private			DList<SceneLoaderJob>	m_Jobs = new DList<SceneLoaderJob>();
		private			DPool<SceneLoaderJob>	m_Pool = new DPool<SceneLoaderJob>();

		public bool IsLoading { get { return m_Loading; } }

		public static void Load( string sceneName, bool additive, VoidDelegate callOnLoaded = null )
		{
			if ( Exists )
			{
				LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
				Instance.LoadInternal( sceneName, mode, callOnLoaded );
			}
		}

		public static void Unload( string sceneName )
		{
			if ( Exists )
			{
				Instance.UnloadInternal( sceneName );
			}
		}

		/// <summary>
		/// Loads requested while the coroutine runs, including those requested from callbacks, only
		/// join the queue.
		/// </summary>
		private void LoadInternal( string sceneName, LoadSceneMode mode, VoidDelegate callOnLoaded )
		{
			SceneLoaderJob job	= m_Pool.Pop();
			job.m_SceneName		= sceneName;
			job.m_OnSceneLoaded	= callOnLoaded;
			job.m_LoadMode		= mode;
			m_Jobs.InsertAtEnd( job );

			if ( !m_Loading )
			{
				m_Loading = true;
				StartCoroutine( HandleLoading() );
			}
		}

		/// <summary>
		/// Unloading bypasses the queue, the overlay and the pause.
		/// </summary>
		private void UnloadInternal( string sceneName )
		{
			SceneManager.UnloadSceneAsync( sceneName );
		}

		/// <summary>
		/// Before BootLoader.Booted, both registration methods ignore the call.
		/// </summary>
		public static void RemoveCallOnSceneLoaded( VoidDelegate call )
		{
			if ( BootLoader.Booted )
			{
				OnAllScenesLoaded -= call;
			}
		}

		/// <summary>
		/// When no load is running, the call runs immediately; otherwise it is registered once, by
		/// removing before adding.
		/// </summary>
		public static void CallOnSceneLoaded( VoidDelegate call )
		{
			if ( BootLoader.Booted )
			{
				if ( false == Instance.m_Loading )
				{
					call();
				}
				else
				{
					OnAllScenesLoaded -= call;
					OnAllScenesLoaded += call;
				}
			}
		}

		private IEnumerator HandleLoading()
		{
			// The overlay and pause are requested with this as the key and released at the end. No
			// scene starts loading until the screen is fully covered.
			ScreenOverlayManager.RequestOverlay( this );
			PauseManager.PauseGame( this );
			yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();

		LoadJobs:
			while ( m_Jobs.Count > 0 )
			{
				// Jobs are taken from the root and appended at the end, so scenes load in request
				// order.
				SceneLoaderJob job = m_Jobs.Root;
				job.Remove();

				AsyncOperation async = SceneManager.LoadSceneAsync( job.m_SceneName, job.m_LoadMode );
				// The coroutine waits one frame, then for the async operation, then one more frame
				// before looking the scene up by name.
				yield return null;
				yield return async;
				yield return null;

				Scene newScene = SceneManager.GetSceneByName( job.m_SceneName );

				GameObject[] tops = newScene.GetRootGameObjects();
				foreach ( GameObject top in tops )
				{
					// ******** Build Nested Prefabs ********
					{
						NestedPrefabBase[] nestedPrefabs = top.GetComponentsInChildren<NestedPrefabBase>( true );
						NestedPrefabBuilder builder = new NestedPrefabBuilder();
						foreach ( NestedPrefabBase nested in nestedPrefabs )
						{
							// Nested prefabs that are already built are unbuilt first, so each one
							// is rebuilt.
							if ( nested.Built ) nested.Unbuild();
							builder.AddJob( nested.BuildThis );
						}

						// Works on the jobs for about 30 ms a frame to spread the cost across frames.
						while ( builder.DoSomeJobs( 30 ) )
						{
							yield return null;
						}

						// ******** Build Combiners ********
						MeshAutoCombiner[] combiners = top.GetComponentsInChildren<MeshAutoCombiner>( true );
						foreach ( MeshAutoCombiner combiner in combiners )
						{
							builder.AddJob( combiner.BuildThis );
						}
						while ( builder.DoSomeJobs( 30 ) )
						{
							yield return null;
						}
						builder.Complete();
					}
				}

				foreach ( GameObject top in tops )
				{
					// Root objects are handled one at a time; each post-load coroutine finishes
					// before the next one starts.
					yield return StartCoroutine( PostLoadMonoBehaviour.HandlePostLoad( top ) );
				}

				job.Complete();
				m_Pool.Push( job );
			}


			// The global callbacks are cleared before running, so each registration fires once.
			if ( OnAllScenesLoaded != null )
			{
				VoidDelegate calls = OnAllScenesLoaded;
				OnAllScenesLoaded = null;
				calls();
				// Jumps back to the queue because the callbacks may have queued more loads.
				// m_Loading is still true, so those loads were only appended.
				goto LoadJobs;
			}

			// Reached only when both the queue and the global callbacks are empty.
			m_Loading = false;
			ScreenOverlayManager.ReleaseOverlay( this );
			PauseManager.UnPause( this );
			yield break;
		}
	}
}
