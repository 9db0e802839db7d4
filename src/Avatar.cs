/*
 * Central avatar component that other scripts query for the eye body's position, velocity, scale,
 * ground data and movement state. After boot, Start registers the root with the player, links the
 * camera focus, takes the Rigidbody and SphereCollider from m_Eye, collects renderers and creates
 * a global RTPC. FixedUpdate advances the facing interpolator and derives acceleration from
 * successive velocities. Update publishes speed values, and LateUpdate hides the eye renderers
 * when BubbleManager reports a cull. The attractor set and scaler are cached only by
 * ResetChildObjects. Many members use Body directly, so they need Start to have found m_Eye.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class Avatar : PlayerSpecificMonoBehaviour
{
    private WwiseRtpc   _bubbleAttractRtpc;
    private int _bubbleNumber;



	public int BubbleNumber
	{
		get{
			return _bubbleNumber;
		}
		set{
            if (_bubbleNumber != value)
            {
                _bubbleNumber = value;
            }
		}
	}
	
	/// <summary>
	/// A single static slot shared by all avatars; nothing in this class assigns it, so it stays
	/// null until a caller sets Instance.
	/// </summary>
	private static Avatar      m_avatar = null;
	
	public static Avatar  Instance
	{
		get { return m_avatar; }
		set { m_avatar = value; }
	}
	
	public float               m_Floatiness;
	public GameObject          m_Eye;
	
	private AttractorSet       m_AttractorSet;
	private Scaler             m_Scaler;
	private LayerMask          m_WaterLayerMask;
	
	
	[System.NonSerialized]
	public Light                m_Light;
	[System.NonSerialized]
	public Renderer[]           m_EyeRenderers;
	public List<Renderer>       m_BodyRenderers;
	
	[System.NonSerialized]
	public Dictionary<int, List<Vector3>>  m_PreviousAttractors = new Dictionary<int, List<Vector3>>();
	
	public Rigidbody  Body { get; set; }
	public CameraFocus  Focus { get; set; }

	public AttractorSet  ActiveAttractors {
		get { return m_AttractorSet; }
	}

	public Scaler  ActiveScaler {
		get { return m_Scaler; }
	}

	public TransformDefinition  ActiveTransform { get; set; }

	public Vector3  GroundPosition { get; set; }
	public Vector3  DesiredVelocity { get; set; }
	
	public SphereCollider  SphereCollider { get; set; }

	public float  EyeRadius {
		// World-space radius: the local collider radius times the collider transform's vertical
		// lossy scale, so 0.5 at scale 2 gives 1; it is 0 before a collider is found.
		get { return (SphereCollider != null ? (SphereCollider.radius * SphereCollider.transform.lossyScale.y) : 0.0f); }
	}
	
	/// <summary>
	/// These hold the last fixed-step velocity and the acceleration derived from it, which
	/// GetMovingFrameInfo reports.
	/// </summary>
	Vector3 m_LastVelocity = VectorUtils.zero3;
	Vector3 m_Acceleration = VectorUtils.zero3;
	
	public Vector3  EyePosition {
		get { return (Body != null ? Body.transform.position : transform.position); }
	}
	
	public Vector3  EyeScale {
		get { return (Body != null ? Body.transform.localScale : VectorUtils.one3); }
	}
	
	
	public interpolator m_Forward = new interpolator();
	
	private AvatarState m_State = new AvatarState();
	
	public AvatarState  State {
		get { return m_State; }
	}
	
	public Vector3  GroundNormal { get; set; }
	public Vector3  WaterCurrent { get; set; }
	
	private float  m_ControlDisabledUntil;
	public bool    DisabledControl {
		// Control stays disabled until the latest end set by DisableControl; a shorter call
		// does not cut a longer disable short.
		get { return (Time.time < m_ControlDisabledUntil); }
	}
	
	
	public void  DisableControl( float interval )
	{
		// At time 10, DisableControl(3) followed by DisableControl(1) leaves the end at 13; a zero
		// or negative interval never makes control disabled.
		m_ControlDisabledUntil = Mathf.Max(m_ControlDisabledUntil, Time.time + interval);
	}
	
	
	private void  Start()
	{
		if (BootLoader.Booted)
		{
			Player.AssignPlayerRoot(gameObject);
			
			ConnectChildFocus();
			
			if (m_Eye != null)
			{
				Body = m_Eye.GetComponent<Rigidbody>();
				SphereCollider = m_Eye.GetComponent<SphereCollider>();
			
				// Body is dereferenced here, so m_Eye must carry a Rigidbody.
				GroundPosition = Body.worldCenterOfMass;
			
				m_EyeRenderers = m_Eye.GetComponentsInChildren<Renderer>(true);
			}
			
			m_BodyRenderers = new List<Renderer>();
			
			Transform  joyStar = FindInChildren(transform, "JoyStar");
			
			if (joyStar != null)
				m_BodyRenderers.AddRange(joyStar.GetComponentsInChildren<Renderer>(true));
			
			m_Forward.SetValue(VectorUtils.forward3);
			
			m_Light = GetComponentInChildren<Light>();
				
			// A bit mask selecting only the layer named Water, used by IsOnWater.
			m_WaterLayerMask = 1 << LayerMask.NameToLayer("Water");
			
			GroundSpeed = 0.0f;

            // Created only after boot and left unregistered: Absorb registers and drives the global
            // "BubbleAttract", which this copy would otherwise silence. OnDisable destroys it in all
            // cases.
            _bubbleAttractRtpc = WwiseRtpc.CreateGlobalRtpc(
                "BubbleAttract",   "Attract_Bubbles",   0.0f,  100.0f,   0.0f,    100.0f,
                false, 0.3f, 1f, 1f, false);
        }
	}

	private void OnDisable()
	{
		WwiseRtpc.DestroyGlobalRtpc(_bubbleAttractRtpc);
	}
	
	public void  ConnectChildFocus()
	{
		CameraFocus  comp = null;
		
		if (ConnectChildReference(ref comp))
			Focus = comp;
	}
	
	
	public Vector3  CentreOfMass {
		get { return Body.worldCenterOfMass; }
	}
	
	public float  Speed {
		get { return Body.velocity.magnitude; }
	}
	
	public float  HorizontalSpeed {
		// Speed in the horizontal XZ plane only; vertical velocity is ignored.
		get { return Mathf.Sqrt(VectorUtils.SquaredMagnitudeXZ(Body.velocity)); }
	}
	
	public Vector3  AttractorSetPosition {
		get { return GroundPosition; }
	}
	
	public Quaternion  AttractorSetRotation {
		// Combines the smoothed forward direction with world up; AttractorSet copies this rotation
		// every frame.
		get { return VectorUtils.SafeLookRotation(m_Forward.Value, VectorUtils.up3); }
	}
	
	public float  GroundSpeed { get; set; }
	
	public Vector3  GetPosition()
	{
		if (Body)
			return Body.worldCenterOfMass;
		
		return VectorUtils.zero3;
	}
	
	public Vector3  GetVelocity()
	{
		if (Body)
			return Body.velocity;
		
		return VectorUtils.zero3;
	}
	
	public Vector3  GetAngularVelocity()
	{
		if (Body)
			return m_Forward.AngularVelocity;
		
		return VectorUtils.zero3;
	}
	
	public void  GetMovingFrameInfo( ref MovingFrameInfo frame )
	{
		frame.m_Position        = AttractorSetPosition;
  		frame.m_Velocity        = GetVelocity();
  		frame.m_AngularVelocity = GetAngularVelocity();
	  	frame.m_Acceleration    = m_Acceleration;
	}
	
	private GameFloatValue  m_PlayerSpeed = new GameFloatValue();
	private GameFloatValue  m_PlayerGroundSpeed = new GameFloatValue();
	private GameFloatValue  m_PlayerFallSpeed = new GameFloatValue();
	
	private void  Update()
	{
		m_PlayerSpeed.Value = Speed;
		m_PlayerGroundSpeed.Value = GroundSpeed;
		// Fall speed is the size of the vertical velocity component, so it is positive whether the
		// body moves up or down.
		m_PlayerFallSpeed.Value = VectorUtils.ProjectOntoDirection(Body.velocity, VectorUtils.up3).magnitude;
	}
	
	
	private void  FixedUpdate()
	{
		m_Forward.Update(Time.fixedDeltaTime);
		
		if( Time.fixedDeltaTime > 0.0f )
		{
			Vector3 newVel = GetVelocity();
			// Finite difference over one physics step: velocity going from (0,0,0) to (0,1,0) in a
			// 0.02 s step gives an acceleration of (0,50,0).
			m_Acceleration = ( newVel - m_LastVelocity ) / Time.fixedDeltaTime;
			m_LastVelocity = newVel;
		}
	}

	private void  LateUpdate()
	{
		Camera cam = BubblesGame.BubblesInstance.GetPlayInstance().View.GetMainCamera();
		
		if (cam)
		{
			Vector3  cameraPosition = cam.transform.position;

			int eyeRenderCount = m_EyeRenderers.Length;
			if( eyeRenderCount > 0 )
			{
				// The cull decision is made once from the first eye renderer and applied to all of
				// them.
				bool  cull = BubbleManager.MoveAwayFromCamera(m_EyeRenderers[0], cameraPosition, EyeRadius, BubbleManager.Instance.m_CullDistance);
				for( int i = 0; i < eyeRenderCount; ++i )
					m_EyeRenderers[i].enabled = !cull;
			}
		}
	}
	
	
	public bool  IsOnWater()
	{
        int collNumber;
        PhysicsUtils.OverlapSphereNonAlloc(GetPosition(), EyeRadius, (int)m_WaterLayerMask, out collNumber);
		// Counts colliders on the Water layer that overlap a sphere of the eye radius around the
		// body's centre of mass; with no body, the sphere sits at the origin.
		return  collNumber > 0;
	}
	
	
	public void  ResetChildObjects()
	{
		// ActiveAttractors and ActiveScaler return these cached values, which stay stale until
		// this is called again after the child objects change.
		m_AttractorSet = GetComponentInChildren<AttractorSet>();
		m_Scaler       = GetComponentInChildren<Scaler>();
	}
}
