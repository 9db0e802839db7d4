/*
 * Singleton registry of active GameViews. Views register on enable and take IDs from a counter
 * that starts at zero and only increases, so an ID is not reused after its view unregisters. The
 * list keeps registration order, and the map gives lookup by ID. Queries find views by tag, by the
 * player ID each view reports, or as the first unclaimed one, and the manager relays the
 * activation call from GameView.Generate to subscribed listeners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
	[AddComponentMenu("")]
	public class GameViewManager : DiscordSystem<GameViewManager>
	{
		private List<GameView> m_Views;
		private Dictionary<int,GameView> m_ViewMap;

		private bool m_Valid = false;
		private int m_NextViewID;

		// Callbacks
		private GameViewDelegate m_OnGameViewActivate;

		// Events

		public static void ListenForGameViewActivate( GameViewDelegate call )
		{
			if ( Exists == true )
			{
				Instance.m_OnGameViewActivate += call;
			}
		}

		public static void StopListeningForGameViewActivate( GameViewDelegate call )
		{
			if ( Exists == true )
			{
				Instance.m_OnGameViewActivate -= call;
			}
		}

		public void SignalGameViewActivate( GameView view )
		{
			if ( m_OnGameViewActivate != null )
			{
				m_OnGameViewActivate( view );
			}
		}

		// Functions

		public static GameView GetPlayerViewFromGameObject( GameObject obj )
		{
			PlayerSession player = PlayerSessionManager.GetPlayerFromObject( obj, false );
			if ( player )
			{
				return ( player.GetView() );
			}
			else
			{
				return ( null );
			}
		}

		private void Validate()
		{
			// Creates the collections on first use; later calls find m_Views set and leave it
			// alone.
			if ( ( m_Valid == false ) && ( m_Views == null ) )
			{
				m_Views = new List<GameView>();
				m_ViewMap = new Dictionary<int,GameView>();
			}
		}

		public GameViewManager RegisterView( GameView view, out int viewID )
		{
			viewID = -1;

			Validate();

			// A view this manager already owns is not added again, and the caller gets ID -1.
			if ( view.ViewManager != this )
			{
				viewID = m_NextViewID;
				m_Views.Add( view );
				// Dictionary.Add throws on a repeated key; the increasing counter keeps keys
				// distinct.
				m_ViewMap.Add( viewID, view );

				++m_NextViewID;
			}

			return ( this );
		}

		public bool UnregisterView( GameView view )
		{
			if ( view.ViewManager == this )
			{
				m_Views.Remove( view );
				// Uses the view's current ID, so GameView.Unregister calls this before resetting
				// its ID to -1.
				m_ViewMap.Remove( view.ViewID );
				return ( true );
			}

			return ( false );
		}

		public GameView GetView( int viewID )
		{
			Validate();

			GameView result = null;
			m_ViewMap.TryGetValue( viewID, out result );
			return ( result );
		}

		public GameView[] GetViewsByTag( string tag )
		{
			Validate();

			// Returns null with no views registered, but an empty array when views exist and none
			// has the tag.
			if ( m_Views.Count > 0 )
			{
				List<GameView> viewsByTag = new List<GameView>( m_Views.Count );
				int numViews = m_Views.Count;
				for ( int i = 0; i < numViews; ++i )
				{
					if ( m_Views[ i ].gameObject.CompareTag( tag ) == true )
					{
						viewsByTag.Add( m_Views[ i ] );
					}
				}

				return ( viewsByTag.ToArray() );
			}

			return ( null );
		}

		public GameView[] GetPlayerViews( int playerID )
		{
			// A negative player ID raises an exception before any search.
			if ( playerID < 0 )
			{
				throw new System.IndexOutOfRangeException( "invalid playerID" );
			}

			Validate();

			int numViews = m_Views.Count;
			List<GameView> playerViews = new List<GameView>( numViews );
			for ( int i = 0; i < numViews; ++i )
			{
				if ( m_Views[ i ].PlayerID == playerID )
				{
					playerViews.Add( m_Views[ i ]);
				}
			}

			return ( playerViews.ToArray() );
		}

		public GameView GetFirstPlayerView( int playerID )
		{
			if ( playerID < 0 )
			{
				throw new System.IndexOutOfRangeException( "invalid playerID" );
			}

			// Tests for null instead of calling Validate, so before any registration it returns
			// null.
			if ( m_Views != null )
			{
				int numViews = m_Views.Count;
				for ( int i = 0; i < numViews; ++i )
				{
					if ( m_Views[ i ].PlayerID == playerID )
					{
						return ( m_Views[ i ] );
					}
				}
			}
			
			return ( null );
		}

		public GameView GetFirstPlayerViewWithTag( int playerID, string tag )
		{
			if ( playerID < 0 )
			{
				throw new System.IndexOutOfRangeException( "invalid playerID" );
			}

			Validate();

			int numViews = m_Views.Count;
			for ( int i = 0; i < numViews; ++i )
			{
				if ( ( m_Views[ i ].PlayerID == playerID ) && ( m_Views[ i ].gameObject.CompareTag( tag ) == true ) )
				{
					return ( m_Views[ i ] );
				}
			}

			return ( null );
		}

		public GameView GetFirstUnclaimedView( string tag = "" )
		{
			Validate();

			// A null or empty tag matches any unclaimed view.
			bool noTag = string.IsNullOrEmpty( tag );

			if ( m_Views.Count > 0 )
			{
				int numViews = m_Views.Count;
				for ( int i = 0; i < numViews; ++i )
				{
					if ( m_Views[ i ].IsClaimed == false)
					{
						if ( ( noTag == true ) || ( m_Views[ i ].gameObject.CompareTag( tag ) == true ) )
						{
							return ( m_Views[ i ] );
						}
					}
				}
			}

			return ( null );
		}

		public void FindAndApplySkyDefinition( GameView target )
		{
			// Uses the SkyDefinition that FindObjectOfType returns and applies it to the camera
			// chosen by GetMainCamera.
			SkyDefinition sky = FindObjectOfType<SkyDefinition>();
			if ( sky != null )
			{
				sky.Apply( target.GetMainCamera() );
			}
		}
	}
}
