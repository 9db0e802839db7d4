/*
 * Owns one player's camera rig and avatar for a level. OnEnable builds the view and two camera
 * controllers from prefabs, but only when none exist, and then cuts to the overview camera.
 * SpawnBubbleAvatar replaces any current avatar, puts it at a random spawn point and makes the
 * overview camera track it. SwitchToPlayCamera then blends to the play camera, starting behind
 * that spawn point. The player session is looked up lazily from slot 0. OnDisable hands the
 * created objects back through that player when one exists and clears every reference, so the next
 * OnEnable rebuilds the rig.
 */
using UnityEngine;
using Discord;

public class PlayInstance : ExtendedMonoBehaviour
{
	public GameObject m_Avatar;
	public GameObject m_View;
	
	//---------------
	// Runtime Values
	
	public float m_RespawnDelay;

	private LevelOverviewCamera  m_OverviewCam;
	private CameraMonoBehaviour  m_PlayCam;
	private GameView m_GameView;
	private PlayerSession m_Player;
	/// <summary>
	/// Set once the game view has been given to the player session, so View does this at most once
	/// per enable; OnDisable clears it.
	/// </summary>
	private bool m_AssignedView;

	/// <summary>
	/// Remembered from the last spawn so the parameterless SwitchToPlayCamera can start the play
	/// camera relative to it.
	/// </summary>
	private SpawnLocation m_SpawnLoc;

	public GameView View 
	{
		get
		{
			// Assignment waits until both a player and a view exist, so early View calls made
			// before anyone joins still return the view without assigning it.
			if ( HasPlayer && !m_AssignedView && m_GameView != null )
			{
				Player.AssignGameObject( m_GameView.gameObject );
				m_AssignedView = true;
			}
			return m_GameView;
		}
	}
	
	public PlayerSession Player
	{
		get
		{
			// A null lookup is not cached, so the slot is queried again on every access until a
			// player appears.
			if ( null == m_Player )
			{
				m_Player = PlayerSessionManager.GetPlayer( 0 );
			}
			return m_Player;
		}
	}
	
	public bool HasPlayer
	{
		get
		{
			return null != Player;
		}
	}

	private CameraMonoBehaviour AddCameraController( GameObject prefab )
	{
		GameObject go = transform.Instantiate( prefab, Vector3.zero, default( Quaternion ) );
		return go.GetComponent<CameraMonoBehaviour>();
	}

	public void OnEnable()
	{
		// m_View is null on the first enable and again after OnDisable clears it, so re-enabling
		// never duplicates the rig.
		if( m_View == null )
		{
			m_View = transform.Instantiate( BubblesGame.BubblesInstance.m_ViewPrefab, Vector3.zero, default( Quaternion ) );
			m_View.name = "Camera";

			m_GameView = m_View.GetComponentInChildren<GameView>();
			// The as-cast yields null if the prefab's controller is not a LevelOverviewCamera.
			m_OverviewCam = AddCameraController( BubblesGame.BubblesInstance.m_OverviewCameraController ) as LevelOverviewCamera;
			m_PlayCam = AddCameraController( BubblesGame.BubblesInstance.m_PlayCameraController );			
		}

		// A blend time of zero cuts straight to the overview instead of blending.
		View.SwitchCamera( m_OverviewCam, 0.0f );
	}
	
	public void OnDisable()
	{
		if ( Player != null )
		{
			Player.ReleaseAndDestroyGameObject( m_Avatar );
			Player.ReleaseAndDestroyGameObject( m_View );
			Player.ReleaseAndDestroyGameObject( m_OverviewCam.gameObject );
			Player.ReleaseAndDestroyGameObject( m_PlayCam.gameObject );
		}
		
		// Cleared even when there is no player, so the next OnEnable always rebuilds.
		m_Avatar = null;
		m_View = null;
		m_OverviewCam = null;
		m_PlayCam = null;
		m_GameView = null;
		m_AssignedView = false;
	}
	
	SpawnLocation PlaceAtRandomSpawnLocation( GameObject obj )
	{
		SpawnLocation spawnLoc = SpawnLocation.GetRandomSpawnLocation();
		// With no spawn location found, the object falls back to the world origin with no
		// rotation, and null is returned.
		if ( spawnLoc )
		{
			obj.transform.position = spawnLoc.transform.position;
			obj.transform.rotation = spawnLoc.transform.rotation;
		}
		else
		{
			obj.transform.position = VectorUtils.zero3;
			obj.transform.rotation = Quaternion.identity;
		}
		return spawnLoc;
	}
	
	public void SwitchToOverviewCamera()
	{
		if ( m_OverviewCam != null )
		{
			// The tracking target is dropped before the blend so the overview camera stops
			// following a removed avatar.
			m_OverviewCam.m_ThingToTrack = null;
			View.SwitchCamera( m_OverviewCam, 2.0f );
		}
	}
	
	public void Unspawn()
	{
		if ( m_Avatar != null )
		{
			m_OverviewCam.m_ThingToTrack = null;
			Player.ReleaseAndDestroyGameObject( m_Avatar );
			m_Avatar = null;
			View.SwitchCamera( m_OverviewCam, 2.0f );
		}
	}
	
	public void SpawnBubbleAvatar()
	{
		// Keeps at most one avatar alive; Unspawn does nothing when none exists.
		Unspawn();
		
		m_Avatar = InstantiateExtensions.InstantiateNested( null, BubblesGame.BubblesInstance.m_AvatarPrefab, Vector3.zero, default( Quaternion ) );
		Avatar.Instance = m_Avatar.GetComponent<Avatar>(); // Initialize singleton
		
		Player.AssignGameObject( m_Avatar );
		
		m_SpawnLoc = PlaceAtRandomSpawnLocation( m_Avatar );
		
		InputSystem.AllowAnyInputToStart = true;
		// The overview camera now follows the avatar's focus point until Unspawn or
		// SwitchToOverviewCamera clears it.
		m_OverviewCam.m_ThingToTrack = m_Avatar.GetComponentInChildren<CameraFocus>().transform;
	}

	public bool CanSwitchToPlayCamera()
	{
		// PlayState polls this each frame and only calls SwitchToPlayCamera once it returns true.
		return ( m_OverviewCam != null && m_OverviewCam.m_CanSwitch );
	}
	
	public void SwitchToPlayCamera()
	{
		// The start pose is 3 units behind the spawn point and 1.5 up, using its rotation. For
		// example, a spawn at the origin facing +Z starts the camera at (0, 1.5, -3) and blends
		// over 2 seconds.
		SwitchToPlayCamera( m_SpawnLoc.transform.position + m_SpawnLoc.transform.forward * -3.0f + VectorUtils.up3 * 1.5f,
		                    m_SpawnLoc.transform.rotation, 
		                    2.0f );
	} 
	
	public void SwitchToPlayCamera( Vector3 startPosition, Quaternion startRotation, float blendTime )
	{
		// The pose is set before the switch so the blend begins from it.
		m_PlayCam.transform.position = startPosition;
		m_PlayCam.transform.rotation = startRotation;

		InputSystem.AllowAnyInputToStart = true;

		View.SwitchCamera( m_PlayCam, blendTime );
	}
}
