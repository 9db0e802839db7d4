/*
 * Tracks up to six local player sessions in fixed slots indexed by player ID, creating each
 * session the first time either input device callback reports that ID. Before any session exists,
 * values can be loaded, read and written on two pending PlayerData stores, one for data and one
 * for preferences, each on its own child object. The next session created absorbs whichever
 * pending stores exist and destroys them. Most static wrappers check Exists and fall back to null,
 * zero, false or empty results, then call instance methods that scan the slot array. The same
 * slots drive split-screen layout, nearest-player lookup and per-player tracking events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Discord
{
	/// <summary>
	/// The empty path hides this component from Unity's Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	public class PlayerSessionManager : DiscordSystem<PlayerSessionManager>
	{
		/// <summary>
		/// The length of the session array built in Start.
		/// </summary>
		private const int c_SessionLimit = 6;

		// Sessions
		private PlayerSession[] m_Sessions;
		/// <summary>
		/// Cached number of non-null slots, recounted by UpdateSessionCount whenever a session is
		/// stored; AnyPlayers, split-screen layout and nearest-player lookup all read it.
		/// </summary>
		private int m_SessionCount;
		public static bool AnyPlayers { get { return Exists ? (Instance.m_SessionCount > 0) : false; } }

		// Pending data
		private PlayerData m_PendingData;
		/// <summary>
		/// The pending stores live on child objects named "PendingData" and "PendingPrefs" under
		/// the manager. A null field means no pending store, and the Clear methods destroy the
		/// object and null both fields together.
		/// </summary>
		private GameObject m_PendingDataObj;
		public static bool HasPendingData { get { return Exists ? (Instance.m_PendingData != null) : false; } }
		public static PlayerData PendingData { get { return Exists ? Instance.m_PendingData : null; } }
		private PlayerData m_PendingPrefs;
		private GameObject m_PendingPrefsObj;
		public static bool HasPendingPrefs { get { return Exists ? (Instance.m_PendingPrefs != null) : false; } }
		public static PlayerData PendingPrefs { get { return Exists ? Instance.m_PendingPrefs : null; } }

		// Handlers
		public PlayerDelegate OnNewPlayer;
		/// <summary>
		/// Adding a handler also calls it at once for every session that already exists. Both
		/// wrappers do nothing when Exists is false.
		/// </summary>
		public static void AddPlayerJoinHandler( PlayerDelegate call ) { if ( Exists ) Instance.AddPlayerJoinHandlerInternal( call ); }
		public static void RemovePlayerJoinHandler( PlayerDelegate call ) { if ( Exists ) Instance.RemovePlayerJoinHandlerInternal( call ); }

		//*** General ***

		static public CameraFocusFollowModule GetFocusFollow( int playerID )
		{
			// Returns null when there is no manager or the slot is empty; GetPlayer throws for IDs
			// outside its range.
			if ( Exists )
			{
				PlayerSession player = GetPlayer( playerID );
				if ( player != null ) return player.FocusFollow;
			}

			return null;
		}

		static public PlayerSession GetNearestPlayer( Vector3 test )
		{ 
			if ( Exists ) return Instance.GetNearestPlayerInternal( test );
			else return null;
		}

		static public bool GetNearestPlayerPosition( Vector3 test, out Vector3 playerPos )
		{
			PlayerSession player = GetNearestPlayer( test );
			// Returns false and a zero vector when no nearest player is found; otherwise it
			// reports that player's FocusFollow.CompletePosition.
			if ( player != null ) { playerPos = player.FocusFollow.CompletePosition; return true; }
			else { playerPos = VectorUtils.zero3; return false; }
		}

		static public PlayerSession GetPlayerFromObject( GameObject obj, bool includeNearest = false )
		{
			// Searches the object and its parents for a PlayerSpecificMonoBehaviour. The
			// nearest-player fallback, using the transform position, runs only when no owner is
			// found and includeNearest is true.
			PlayerSpecificMonoBehaviour player_specific = obj.GetComponentInParent<PlayerSpecificMonoBehaviour>();
			if ( player_specific != null ) return player_specific.Player;

			if ( includeNearest ) return PlayerSessionManager.GetNearestPlayer( obj.transform.position );
			else return null;
		}

		/// <summary>
		/// Checks in order: a PlayerSession itself, then any other Component through its
		/// GameObject, then a GameObject. Any other Object type, or null, yields null.
		/// </summary>
		static public PlayerSession GetPlayerFromContext( UnityEngine.Object obj, bool includeNearest = false )
		{
			PlayerSession player = obj as PlayerSession;
			if ( player ) return player;

			Component com = obj as Component;
			if ( com != null ) return PlayerSessionManager.GetPlayerFromObject( com.gameObject, includeNearest );

			GameObject gobj = obj as GameObject;
			if ( gobj != null ) return PlayerSessionManager.GetPlayerFromObject( gobj, includeNearest );

			return null;
		}

		static public void SplitScreenToMatchPlayerCount()
		{
			if ( Exists )
			{
				// The layout is chosen by total session count: 1 gives full screen, 2 gives
				// two-player rects, and 3 or more give four-player rects. offset advances only for
				// sessions that have a view, so with two sessions in slots 0 and 3, slot 0 gets
				// offset 0 and slot 3 gets offset 1.
				int offset = 0;
				for ( int i = 0; i < c_SessionLimit; i++ )
				{
					if ( Instance.m_Sessions[i] != null )
					{
						GameView view = Instance.m_Sessions[i].GetView();
						if ( view )
						{
							if ( Instance.m_SessionCount == 1 )
							{
								view.SetViewRect1Player();
							}
							else if ( Instance.m_SessionCount == 2 )
							{
								view.SetViewRect2Player( offset );
								offset++;
							}
							else
							{
								view.SetViewRect4Player( offset );
								offset++;
							}
						}
					}
				}
			}
		}

		static public PlayerSession GetPlayer( int playerID )
		{
			if ( Exists ) return Instance.GetPlayerInternal( playerID );
			else return null;
		}

		static public PlayerSession[] GetPlayers()
		{
			if ( Exists ) return Instance.GetPlayersInternal();
			else return new PlayerSession[0];
		}

		/// <summary>
		/// Writes the same key into the Data of every existing session and skips empty slots; the
		/// float and bool overloads below do the same.
		/// </summary>
		static public void SetAllPlayerValue( string name, int value )
		{
			if ( Exists )
			{
				for ( int i = 0; i < c_SessionLimit; i++ )
				{
					PlayerSession player = Instance.m_Sessions[i];
					if ( player != null ) player.Data.Set( name, value );
				}
			}
		}

		static public void SetAllPlayerValue( string name, float value )
		{
			if ( Exists )
			{
				for ( int i = 0; i < c_SessionLimit; i++ )
				{
					PlayerSession player = Instance.m_Sessions[i];
					if ( player != null ) player.Data.Set( name, value );
				}
			}
		}

		static public void SetAllPlayerValue( string name, bool value )
		{
			if ( Exists )
			{
				for ( int i = 0; i < c_SessionLimit; i++ )
				{
					PlayerSession player = Instance.m_Sessions[i];
					if ( player != null ) player.Data.Set( name, value );
				}
			}
		}

		/// <summary>
		/// Creates the pending data store only when the field is null, so values already written
		/// are kept.
		/// </summary>
		private void CreatePendingDataIfMissing()
		{
			if ( m_PendingData == null )
			{
				m_PendingDataObj = CheckForOrAddChild( this.gameObject, "PendingData" );
				m_PendingData = CheckForOrAddComponent<PlayerData>( m_PendingDataObj, true );
			}
		}

		/// <summary>
		/// Unlike the IfMissing helpers, this reassigns both fields unconditionally, so both
		/// pending stores exist afterwards.
		/// </summary>
		public void PreparePendingPlayerData()
		{
			m_PendingPrefsObj = CheckForOrAddChild( this.gameObject, "PendingPrefs" );
			m_PendingPrefs = CheckForOrAddComponent<PlayerData>( m_PendingPrefsObj, true );

			m_PendingDataObj = ExtendedMonoBehaviour.CheckForOrAddChild( this.gameObject, "PendingData" );
			m_PendingData = ExtendedMonoBehaviour.CheckForOrAddComponent<PlayerData>( m_PendingDataObj, true );
		}

		/// <summary>
		/// Preferences load first, and a failed preference load only clears the pending prefs. The
		/// return value reflects only the "PlayerData" load, which also clears pending data when it
		/// fails. For example, if prefs fail and data succeeds, the result is true and only pending
		/// data is present.
		/// </summary>
		private bool LoadPendingPlayerDataInternal()
		{
			m_PendingPrefsObj = CheckForOrAddChild( this.gameObject, "PendingPrefs" );
			m_PendingPrefs = CheckForOrAddComponent<PlayerData>( m_PendingPrefsObj, true );

			LoadJob loadPrefs = new LoadJob( "PlayerPreferences", m_PendingPrefs );
			if ( !loadPrefs.Load() )
			{
				ClearPendingPrefs();
			}



			m_PendingDataObj = ExtendedMonoBehaviour.CheckForOrAddChild( this.gameObject, "PendingData" );
			m_PendingData = ExtendedMonoBehaviour.CheckForOrAddComponent<PlayerData>( m_PendingDataObj, true );

			LoadJob loadData = new LoadJob( "PlayerData", m_PendingData );
			if ( !loadData.Load() )
			{
				ClearPendingData();
				return false;
			}

			return true;
		}

		static public bool LoadPendingPlayerData()
		{
			if ( Exists ) return Instance.LoadPendingPlayerDataInternal();
			return false;
		}

		/// <summary>
		/// Loads only the preferences, clearing them and returning false if the load fails.
		/// </summary>
		private bool LoadPendingPlayerPrefsInternal()
		{
			m_PendingPrefsObj = CheckForOrAddChild( this.gameObject, "PendingPrefs" );
			m_PendingPrefs = CheckForOrAddComponent<PlayerData>( m_PendingPrefsObj, true );

			LoadJob loadPrefs = new LoadJob( "PlayerPreferences", m_PendingPrefs );
			if ( !loadPrefs.Load() )
			{
				ClearPendingPrefs();
				return false;
			}
			
			return true;
		}

		static public bool LoadPendingPlayerPrefs()
		{
			if ( Exists ) return Instance.LoadPendingPlayerPrefsInternal();
			return false;
		}

		/// <summary>
		/// When there is no pending data, these getters return 0, 0.0f, false or string.Empty
		/// without creating a store.
		/// </summary>
		static public int GetPendingDataInt( string name )
		{
			if ( HasPendingData ) return Instance.m_PendingData.GetInt( name ); else return 0;
		}

		static public float GetPendingDataFloat( string name )
		{
			if ( HasPendingData ) return Instance.m_PendingData.GetFloat( name ); else return 0.0f;
		}

		static public bool GetPendingDataBool( string name )
		{
			if ( HasPendingData ) return Instance.m_PendingData.GetBool( name ); else return false;
		}

		static public string GetPendingDataString( string name )
		{
			if ( HasPendingData ) return Instance.m_PendingData.GetString( name ); else return string.Empty;
		}

		/// <summary>
		/// The setters create the pending store on demand, so a write made before any load still
		/// has a place to go.
		/// </summary>
		static public void SetPendingData( string name, int value )
		{
			Instance.CreatePendingDataIfMissing();
			if ( HasPendingData ) Instance.m_PendingData.Set( name, value );
		}

		static public void SetPendingData( string name, float value )
		{
			Instance.CreatePendingDataIfMissing();
			if ( HasPendingData ) Instance.m_PendingData.Set( name, value );
		}

		static public void SetPendingData( string name, string value )
		{
			Instance.CreatePendingDataIfMissing();
			if ( HasPendingData ) Instance.m_PendingData.Set( name, value );
		}

		static public void SetPendingData( string name, bool value )
		{
			Instance.CreatePendingDataIfMissing();
			if ( HasPendingData ) Instance.m_PendingData.Set( name, value );
		}

		static public bool GetPendingStatus( string name )
		{
			if ( HasPendingData ) return Instance.m_PendingData.HasStatus( name );
			return false;
		}

		static public void AddPendingStatus( string name, PlayerData.StatusLifetime lifetime = PlayerData.StatusLifetime.Eternity )
		{
			Instance.CreatePendingDataIfMissing();
			if ( HasPendingData ) Instance.m_PendingData.AddStatus( name, lifetime );
		}

		/// <summary>
		/// Removing a status never creates the store.
		/// </summary>
		static public void RemovePendingStatus( string name ) 
		{
			if ( HasPendingData ) Instance.m_PendingData.RemoveStatus( name );
		}

		/// <summary>
		/// After this, HasPendingData is false and the next setter or AddPendingStatus call
		/// recreates the store.
		/// </summary>
		private void ClearPendingData()
		{
			if ( m_PendingData != null )
			{
				ExtendedMonoBehaviour.CorrectDestroy( m_PendingDataObj );
				m_PendingDataObj = null;
				m_PendingData = null;
			}
		}

		/// <summary>
		/// Writes each pending store that exists under the same keys the load methods read,
		/// "PlayerData" and "PlayerPreferences".
		/// </summary>
		static public void SavePendingData()
		{
			if ( HasPendingData )
			{
				SaveJob save = new SaveJob( "PlayerData", Instance.m_PendingData );
				save.Save();
			}
			if ( HasPendingPrefs )
			{
				SaveJob save = new SaveJob( "PlayerPreferences", Instance.m_PendingPrefs );
				save.Save();
			}
		}

		/// <summary>
		/// Appends pending values into the session and then destroys the pending stores. Only the
		/// first session to claim them receives them; later sessions find nothing unless new
		/// pending values have been written since.
		/// </summary>
		static public void ClaimPendingDataAndPrefs( PlayerSession player )
		{
			if ( Exists )
			{
				// DATA
				if ( Instance.m_PendingData != null )
				{
					player.Data.Append( Instance.m_PendingData, true );
					Instance.ClearPendingData();
				}
				// PREFS
				if ( Instance.m_PendingPrefs != null )
				{
					player.Prefs.Append( Instance.m_PendingPrefs, true );
					Instance.ClearPendingPrefs();
				}
			}
		}

		/// <summary>
		/// Preferences counterpart of CreatePendingDataIfMissing.
		/// </summary>
		private void CreatePendingPrefsIfMissing()
		{
			if ( m_PendingPrefs == null )
			{
				m_PendingPrefsObj = CheckForOrAddChild( this.gameObject, "PendingPrefs" );
				m_PendingPrefs = CheckForOrAddComponent<PlayerData>( m_PendingPrefsObj, true );
			}
		}

		/// <summary>
		/// These preference getters fall back the same way as the data getters and never create a
		/// store.
		/// </summary>
		static public int GetPendingPrefsInt( string name )
		{
			if ( HasPendingPrefs ) return Instance.m_PendingPrefs.GetInt( name ); else return 0;
		}

		static public float GetPendingPrefsFloat( string name )
		{
			if ( HasPendingPrefs ) return Instance.m_PendingPrefs.GetFloat( name ); else return 0.0f;
		}

		static public bool GetPendingPrefsBool( string name )
		{
			if ( HasPendingPrefs ) return Instance.m_PendingPrefs.GetBool( name ); else return false;
		}

		static public string GetPendingPrefsString( string name )
		{
			if ( HasPendingPrefs ) return Instance.m_PendingPrefs.GetString( name ); else return string.Empty;
		}

		/// <summary>
		/// These preference setters create the pending prefs store on demand before writing.
		/// </summary>
		static public void SetPendingPrefs( string name, int value )
		{
			Instance.CreatePendingPrefsIfMissing();
			if ( HasPendingPrefs ) Instance.m_PendingPrefs.Set( name, value );
		}

		static public void SetPendingPrefs( string name, float value )
		{
			Instance.CreatePendingPrefsIfMissing();
			if ( HasPendingPrefs ) Instance.m_PendingPrefs.Set( name, value );
		}

		static public void SetPendingPrefs( string name, string value )
		{
			Instance.CreatePendingPrefsIfMissing();
			if ( HasPendingPrefs ) Instance.m_PendingPrefs.Set( name, value );
		}

		static public void SetPendingPrefs( string name, bool value )
		{
			Instance.CreatePendingPrefsIfMissing();
			if ( HasPendingPrefs ) Instance.m_PendingPrefs.Set( name, value );
		}

		private void ClearPendingPrefs()
		{
			if ( m_PendingPrefs != null )
			{
				ExtendedMonoBehaviour.CorrectDestroy( m_PendingPrefsObj );
				m_PendingPrefsObj = null;
				m_PendingPrefs = null;
			}
		}

		// Dynamic
		private void Start()
		{
			// The slot array exists only from Start onward. The device callbacks registered next
			// are what create sessions.
			m_Sessions = new PlayerSession[c_SessionLimit];
			InputSystem.ListenForPlayerDevice( OnNewPlayerDevice, OnPlayerDeviceChange );
		}

		/// <summary>
		/// Recounts every slot instead of incrementing, so the count stays correct whichever slot
		/// was filled.
		/// </summary>
		private void UpdateSessionCount()
		{
			int count = 0;
			for ( int i = 0; i < c_SessionLimit; i++ )
			{
				if ( m_Sessions[i] != null ) ++count;
			}
			m_SessionCount = count;
		}

		/// <summary>
		/// With two or more sessions, this picks the smallest squared distance from
		/// FocusFollow.CompletePosition to test. Squared distance keeps the same order as distance
		/// without needing a square root. Sessions without a FocusFollow are skipped, and the
		/// result is null if none has one. With exactly one session, slot 0 is returned directly
		/// without checking positions.
		/// </summary>
		private PlayerSession GetNearestPlayerInternal( Vector3 test )
		{
			if ( m_SessionCount > 0 )
			{
				if ( m_SessionCount > 1 )
				{
					PlayerSession nearest = null;
					float nearestDistance = float.MaxValue;
					for ( int i = 0; i < c_SessionLimit; i++ )
					{
						if ( m_Sessions[i] != null )
						{
							PlayerSession player = m_Sessions[i];
							CameraFocusFollowModule focusFollow = player.FocusFollow;
							if ( focusFollow )
							{
								float dist = ( focusFollow.CompletePosition - test ).sqrMagnitude;
								if ( dist < nearestDistance )
								{ 
									nearestDistance = dist;
									nearest = player;
								}
							}
						}
					}
					return nearest;
				}
				else
				{
					return m_Sessions[0];
				}
			}
			else
			{
				return null;
			}
		}

		private PlayerSession GetPlayerInternal( int playerID )
		{
			// Valid IDs are 0 to 5. Any other ID ends in an IndexOutOfRangeException, either from
			// this check or, for 6, from the array access.
			if ( playerID > c_SessionLimit || playerID < 0 ) throw new System.IndexOutOfRangeException();
			return m_Sessions[playerID];
		}

		private PlayerSession[] GetPlayersInternal()
		{
			// Returns a new array of the non-null sessions in slot order; for example, sessions in
			// slots 1 and 4 give a two-element array.
			List<PlayerSession> players = new List<PlayerSession>();

			for ( int i = 0; i < c_SessionLimit; i++ )
			{
				if ( m_Sessions[i] != null )
				{
					players.Add( m_Sessions[i] );
				}
			}

			return players.ToArray();
		}

		/// <summary>
		/// Creates the session on first use; player ID 0 gets the child "PlayerSession_1". The ID
		/// is set before Init, and pending stores are claimed before the slot is filled and
		/// counted. Game-specific preference setup runs last, so it sees the claimed prefs. Later
		/// calls return the stored session.
		/// </summary>
		private PlayerSession GetPlayerSession( int playerID )
		{
			if ( m_Sessions[playerID] == null )
			{
				string name = "PlayerSession_" + ( playerID + 1 ).ToString();
				GameObject child = CheckForOrAddChild( this.gameObject, name );

				PlayerSession session = CheckForOrAddComponent<PlayerSession>( child, true );
				session.m_PlayerID = playerID;
				session.Init();

				ClaimPendingDataAndPrefs( session );

				m_Sessions[playerID] = session;
				UpdateSessionCount();

				if ( GameDefinition.Exists ) GameDefinition.Instance.InitPlayerSpecificPreferences( session );

				return session;
			}
			else
			{
				return m_Sessions[playerID];
			}
		}

		private void AddPlayerJoinHandlerInternal( PlayerDelegate call )
		{
			// in case you register after creation
			for ( int i = 0; i < c_SessionLimit; i++ )
			{
				if ( m_Sessions[i] != null )
				{
					call( m_Sessions[i] );
				}
			}


			// Removing before adding keeps a single subscription even if the same handler is added
			// twice.
			OnNewPlayer -= call;
			OnNewPlayer += call;
		}

		private void RemovePlayerJoinHandlerInternal( PlayerDelegate call )
		{
			OnNewPlayer -= call;
		}

		/// <summary>
		/// Gets or creates the session, stores the device and raises OnNewPlayer with that session.
		/// It then sends a "new_device" tracking event for every session that has a FocusFollow,
		/// each carrying this device's string.
		/// </summary>
		private void OnNewPlayerDevice( int player, DInput.PlayerInputDevice device )
		{
			PlayerSession session = GetPlayerSession( player );
			session.m_InputDevice = device;
			if ( OnNewPlayer != null ) OnNewPlayer( session );
			SendTrackingPerPlayer( "new_device", false, device.ToString() );
		}

		/// <summary>
		/// Does the same session and device update as a new device, but OnNewPlayer is not raised.
		/// </summary>
		private void OnPlayerDeviceChange( int player, DInput.PlayerInputDevice device )
		{
			PlayerSession session = GetPlayerSession( player );
			session.m_InputDevice = device;
			SendTrackingPerPlayer( "changed_device", false, device.ToString() );
		}

		/// <summary>
		/// Sends one tracking event per session that has a FocusFollow, positioned at its
		/// CompletePosition; nothing is sent when Tracking does not exist. When sendYaw is true,
		/// value3 is replaced by the yaw of TrackedTransformRot (euler y, in degrees) as a string.
		/// </summary>
		public void SendTrackingPerPlayer( string eventName, bool sendYaw, string value1 = null, string value2 = null, string value3 = null )
		{
			if ( Tracking.Exists == false ) return;
			Tracking tracking = Tracking.Instance;
				
			for ( int i = 0; i < PlayerSessionManager.c_SessionLimit; i++ )
			{
				if ( m_Sessions[i] != null )
				{
					PlayerSession player = m_Sessions[i];
					CameraFocusFollowModule cameraFF = player.FocusFollow;
					if ( cameraFF )
					{
						if ( sendYaw )
						{
							Quaternion rot = cameraFF.TrackedTransformRot;
							Vector3 euler = rot.eulerAngles;
							value3 = euler.y.ToString();
						}

						NetRequest req = tracking.StartTrackingEvent( eventName );
						tracking.AddTrackingPosition( ref req, cameraFF.CompletePosition );
						tracking.AddTrackingVars( ref req, value1, value2, value3 );
						tracking.SendRequest( ref req );
					}
				}
			}
		}

		/// <summary>
		/// Integer variant: casting the yaw truncates it, so 123.9 degrees is sent as 123.
		/// </summary>
		public void SendTrackingPerPlayer( string eventName, bool sendYaw, int value1 = 0, int value2 = 0, int value3 = 0 )
		{
			if ( Tracking.Exists == false ) return;
			Tracking tracking = Tracking.Instance;
				
			for ( int i = 0; i < PlayerSessionManager.c_SessionLimit; i++ )
			{
				if ( m_Sessions[i] != null )
				{
					PlayerSession player = m_Sessions[i];
					CameraFocusFollowModule cameraFF = player.FocusFollow;
					if ( cameraFF )
					{
						if ( sendYaw )
						{
							value3 = (int) cameraFF.TrackedTransformRot.eulerAngles.y;
						}

						NetRequest req = tracking.StartTrackingEvent( eventName );
						tracking.AddTrackingPosition( ref req, cameraFF.CompletePosition );
						tracking.AddTrackingVars( ref req, value1, value2, value3 );
						tracking.SendRequest( ref req );
					}
				}
			}
		}
	}
}
