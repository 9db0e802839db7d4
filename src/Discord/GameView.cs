/*
 * A per-player view that owns a CameraManager and exposes its reference camera's pose, rays and
 * screen mapping. When enabled after boot, it registers with GameViewManager for a view ID, finds
 * or adds a CameraManager on its object, and announces its activation to the manager's listeners;
 * disabling unregisters it. A player claiming the view points the camera manager at the player's
 * focus target, switches to the initial camera and applies the scene's sky definition; release
 * clears the focus. Helper methods set normalized viewport rectangles for one-, two- and
 * four-player splits.
 */
using UnityEngine;

namespace Discord
{
	[AddComponentMenu("Discord/Camera/Game View")]
	public class GameView : PlayerSpecificMonoBehaviour
	{
		/// <summary>
		/// Switched to with zero blend time when a player claims the view.
		/// </summary>
		public CameraMonoBehaviour m_InitialCameraController;

		private GameViewManager m_ViewManager;
		private CameraManager m_CamManager;
		/// <summary>
		/// -1 marks an unregistered view; IsValid tests it together with the manager reference.
		/// </summary>
		private int m_ViewID = -1;

		// Properties

		public GameViewManager ViewManager
		{
			get
			{
				return ( m_ViewManager );
			}
		}

		public CameraManager CamManager
		{
			get
			{
				return ( m_CamManager );
			}
		}

		public int ViewID
		{
			get
			{
				return ( m_ViewID );
			}
		}

		public bool IsValid
		{
			get
			{
				return ( ( m_ViewID >= 0 ) && ( m_ViewManager != null ) );
			}
		}

		public Vector3 Position
		{
			// Pose and screen members read m_CamManager, which is only set once Generate has run.
			get
			{
				return ( m_CamManager.ReferenceCamera.transform.position );
			}
		}

		public Vector3 Forward
		{
			get
			{
				return ( m_CamManager.ReferenceCamera.transform.forward );
			}
		}

		public Vector3 Up
		{
			get
			{
				return ( m_CamManager.ReferenceCamera.transform.up );
			}
		}

		public Quaternion Rotation
		{
			get
			{
				return ( m_CamManager.ReferenceCamera.transform.rotation );
			}
		}

		// https://docs.unity3d.com/ScriptReference/Camera.ScreenPointToRay.html

		public Ray MouseRay
		{
			get
			{
				return ( m_CamManager.ReferenceCamera.ScreenPointToRay( Input.mousePosition ) );
			}
		}

		public Vector3 WorldToScreenPoint( Vector3 worldPosition )
		{
			return ( m_CamManager.ReferenceCamera.WorldToScreenPoint( worldPosition ) );
		}

		public void SetViewRect( Rect rect )
		{
			m_CamManager.SetViewRect( rect );
		}

		public void SetViewRect1Player()
		{
			// Viewport rects are normalized, so (0, 0, 1, 1) fills the screen.
			m_CamManager.SetViewRect( new Rect( 0.0f, 0.0f, 1.0f, 1.0f ) );
		}

		public void SetViewRect2PlayerLeft()
		{
			m_CamManager.SetViewRect( new Rect( 0.0f, 0.0f, 0.5f, 1.0f ) );
		}

		public void SetViewRect2PlayerRight()
		{
			m_CamManager.SetViewRect( new Rect( 0.5f, 0.0f, 0.5f, 1.0f ) );
		}

		public void SetViewRect2Player( int id )
		{
			// Only id 0 gets the left half; every other id, negative ones included, gets the right
			// half.
			if ( id == 0 )
			{
				SetViewRect2PlayerLeft();
			}
			else
			{
				SetViewRect2PlayerRight();
			}
		}

		/// <summary>
		/// In Unity viewport rects, y=0 is the bottom edge, so the top quadrants start at y=0.5.
		/// </summary>
		public void SetViewRect4PlayerTopLeft()
		{
			m_CamManager.SetViewRect( new Rect( 0.0f, 0.5f, 0.5f, 0.5f ) );
		}

		public void SetViewRect4PlayerTopRight()
		{
			m_CamManager.SetViewRect( new Rect( 0.5f, 0.5f, 0.5f, 0.5f ) );
		}

		public void SetViewRect4PlayerBottomLeft()
		{
			m_CamManager.SetViewRect( new Rect( 0.0f, 0.0f, 0.5f, 0.5f ) );
		}

		public void SetViewRect4PlayerBottomRight()
		{
			m_CamManager.SetViewRect( new Rect( 0.5f, 0.0f, 0.5f, 0.5f ) );
		}

		public void SetViewRect4Player( int id )
		{
			// Ids 0, 1 and 2 map to top-left, top-right and bottom-left; any other id gets
			// bottom-right.
			if ( id == 0 )
			{
				SetViewRect4PlayerTopLeft();
			}
			else if ( id == 1 )
			{
				SetViewRect4PlayerTopRight();
			}
			else if ( id == 2 )
			{
				SetViewRect4PlayerBottomLeft();
			}
			else
			{
				SetViewRect4PlayerBottomRight();
			}
		}

		public void PushCamera( CameraMonoBehaviour camera, float blendTime )
		{
			Player.AssignGameObject( camera.gameObject );
			m_CamManager.PushCamera( camera, blendTime );
		}

		public void PopCamera( CameraMonoBehaviour camera, float blendTime )
		{
			m_CamManager.PopCamera( camera, blendTime );
		}

		public void SwitchCamera( CameraMonoBehaviour camera, float blendTime )
		{
			// A null player and a null camera manager are each skipped here.
			if ( Player != null )
			{
				Player.AssignGameObject( camera.gameObject );
			}

			if ( m_CamManager != null )
			{
				m_CamManager.SwitchCamera( camera, blendTime );
			}
		}

		// Unity Functions

		private void OnEnable()
		{
			// A view enabled before boot completes is not registered by this callback.
			if ( BootLoader.Booted == true )
			{
				Register();
				Generate();
			}
		}

		private void OnDisable()
		{
			Unregister();
		}

		// Functions

		private void Register()
		{
			// Skips registration while the view already holds a manager, so it is never added
			// twice.
			if ( m_ViewManager == null )
			{
				m_ViewManager = GameViewManager.Instance.RegisterView( this, out m_ViewID );
			}
		}

		private void Unregister()
		{
			if ( m_ViewManager != null )
			{
				GameViewManager.Instance.UnregisterView( this );
				m_ViewManager = null;
				m_ViewID = -1;
			}
		}

		private void Generate()
		{
			// The camera manager must be gathered before listeners hear that the view is active.
			m_CamManager = CheckForOrAddComponent<CameraManager>( gameObject, true );
			m_CamManager.ForceGatherAndValidate();

			ViewManager.SignalGameViewActivate( this );
		}

		protected override void OnReleasedByPlayer( int playerID )
		{
			m_CamManager.FocusFollow = null;
		}

		protected override void OnClaimedByPlayer( PlayerSession player )
		{
			m_CamManager.FocusFollow = player.FocusFollow;
			m_CamManager.SwitchCamera( m_InitialCameraController, 0.0f );

			m_ViewManager.FindAndApplySkyDefinition( this );
		}

		/// <summary>
		/// Turns 2D input into a world direction on the plane with the given normal: x follows the
		/// camera's flattened right, y its flattened forward. A camera facing +Z with an upward
		/// normal maps (1, 1) to (1, 0, 1), and with no reference camera the result is (x, y, 0).
		/// </summary>
		public Vector3 MapInputIntoXZViewFlat( Vector2 input, Vector3 normal )
		{
			Vector3 result = input;

			if ( m_CamManager.ReferenceCamera != null )
			{
				Vector3 forward = VectorUtils.ProjectOntoPlane( m_CamManager.ReferenceCamera.transform.forward, normal ).normalized;
				Vector3 right = VectorUtils.ProjectOntoPlane( m_CamManager.ReferenceCamera.transform.right, normal ).normalized;

				result = ( input.x * right ) + ( input.y * forward );
			}

			return ( result );
		}

		public Camera GetMainCamera()
		{
			// Falls back to the first game camera, or to null when there are no game cameras.
			if ( m_CamManager.m_MainCamera == null )
			{
				if ( m_CamManager.m_GameCameras.Length > 0 )
				{
					return ( m_CamManager.m_GameCameras[ 0 ] );
				}
				else
				{
					return ( null );
				}
			}
			else
			{
				return ( m_CamManager.m_MainCamera );
			}
		}

		public Camera GetTaggedCamera( string tag )
		{
			// A camera carrying the tag wins over the main camera, which is only the fallback.
			int numCameras = m_CamManager.m_GameCameras.Length;
			for ( int i = 0; i < numCameras; ++i )
			{
				if ( m_CamManager.m_GameCameras[ i ].CompareTag( tag ) == true )
				{
					return ( m_CamManager.m_GameCameras[ i ] );
				}
			}

			return ( GetMainCamera() );
		}
	}
}
