/*
 * Holds a player avatar's rigidbody against this object. A trigger contact starts a Sucking phase
 * that pulls the avatar's body toward an attract point. A Stuck phase then pins the body there,
 * while swing input pushes this object's own rigidbody around a pivot. Any drop (a jump event,
 * DropAndDisable or OnDisable) moves to Disabled, which times back to Idle unless the drop was
 * marked permanent. While holding, Update feeds the swing angle into an audio RTPC and slides the
 * eye visuals, and FixedUpdate does the physics each step. After a drop, a coroutine hands
 * velocity to the released body and re-enables colliders.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Discord;

public class PlayerMagnet : PlayerSpecificMonoBehaviour {
	public bool m_UseControls = true;
	public float m_MaxAcceleration = 1.0f;
	public float m_MaxSpeed = 5.0f;		
	public float m_EyeLerpSpeed = 4.0f;				
	/// <summary>
	/// Scaled by the avatar's EyeRadius and rotated by m_AttractPosition to offset the hold point;
	/// at zero, the avatar is held exactly at m_AttractPosition.
	/// </summary>
	public Vector3 m_RadiusOffset = VectorUtils.zero3;
	public float m_StuckDistance = 0.2f;
	/// <summary>
	/// Seconds spent Disabled after an ordinary drop, and also the delay before the restore
	/// coroutine turns the colliders back on.
	/// </summary>
	public float m_DisableFor = 1.0f;
	public float m_FocusLocking = 4.0f;
	public CameraFocus m_Focus;
	public GameObject m_DisableCollider;
	/// <summary>
	/// Hidden while a player is held and shown again once the release delay has passed;
	/// m_StuckEnable works the other way round.
	/// </summary>
	public GameObject m_StuckDisable;
	public GameObject m_StuckEnable;
	public ParticleSystem m_SuckParticles;
	public ParticleSystem m_SuckBurstParticles;
	
	public Transform m_AttractPosition;
	/// <summary>
	/// Pivot for swing control: pushes are kept perpendicular to the line from this object's body
	/// to this point.
	/// </summary>
	public Transform m_ImpulseAround;
	
	/// <summary>
	/// When set, the swing angle is measured from this object; otherwise Start finds a root by
	/// climbing the parent chain.
	/// </summary>
	public GameObject m_RootObject;

    /// <summary>
    /// When set, the held body is kinematic while Sucking, and jump events do not release the
    /// player.
    /// </summary>
    public bool m_ForceKinematic;
    private bool m_cachedKinematic;

	// private
	private Rigidbody m_MyBody;
	private Rigidbody m_ConnectedBody;
	
	private Avatar m_ConnectedPlayer;
	private Vector3 m_DesiredVelocity = VectorUtils.zero3;
	/// <summary>
	/// Compared with Time.time: trigger contacts attach again and Disabled returns to Idle only
	/// after it; float.MaxValue keeps the magnet disabled.
	/// </summary>
	private float m_DisabledUntil;
	
	private State m_State;
	
	private InputMap m_Input;
	private InputAxis2D m_SwingInput;
	
	private GameView m_View;
	
	private Transform m_EyeVisuals;		
	/// <summary>
	/// Sucking start in frame time for the eye lerp in Update; m_SuckFixedStart is the same moment
	/// in fixed time for the body lerp.
	/// </summary>
	private float m_SuckStart;
	private float m_SuckFixedStart;
	
	/// <summary>
	/// Solid colliders under m_DisableCollider, switched off while holding and turned back on after
	/// release; the list is refilled on each attach.
	/// </summary>
	private List<Collider> m_DisableColliders = new List<Collider>();
	/// <summary>
	/// Once set by DropAndDisable, every later drop leaves the magnet disabled for good; this class
	/// never clears it.
	/// </summary>
	private bool m_DisableAfterDrop;

    private ScaleRiseRtpc _rtpc = null;

	private Transform m_rootTransform;
	public List<ScaleRise> m_ScaleRises = new List<ScaleRise>();

    private readonly GameEvent m_OnIdle = new GameEvent();
    private readonly GameEvent m_OnSucking = new GameEvent();
    private readonly GameEvent m_OnStuck = new GameEvent();

	public string m_RtpcName = "Snail_Altitude";
	
	void PlaySuckBurst()
	{
		if(m_SuckBurstParticles)
		{
			m_SuckBurstParticles.Play();
		}
	}

    /// <summary>
    /// A forced disable takes the direct path only when Idle, where nothing is held. In any other
    /// state DropIt runs, and the flag just set makes it disable permanently.
    /// </summary>
    public void DropAndDisable(bool jump, bool forceDisable = false)    
	{
		m_DisableAfterDrop = true;
        if(forceDisable && m_State == State.Idle)
        {
            ChangeState(State.Disabled);                
            m_DisabledUntil = float.MaxValue;
        }
        else
        {
            DropIt(jump);
        }
	}

	public bool IsHolding	{ get { return m_State == State.Sucking || m_State == State.Stuck; } }
			
    private enum State
	{
		Idle,
		Sucking,
		Stuck,
		Disabled
	}

	/// <summary>
	/// Caches the input axis, view and own body; cached values are reused by later attachments.
	/// Call it after m_ConnectedPlayer is set, because the view lookup reads the player ID from
	/// that field rather than from the argument.
	/// </summary>
	void ConnectReferences(Avatar avatar)
	{
		// get the inputmap and such
		if(m_UseControls)
		{
			if(m_Input == null)
			{
				m_Input = avatar.GetComponent<InputMap>();
			}

			if(m_Input != null)
			{
				if(m_SwingInput == null)
				{
					m_SwingInput = m_Input.GetInput<InputAxis2D>("Swing");
				}
			}
			else
			{
				m_SwingInput = null;
			}
		}

		AddCameraFocus();

		if(m_View == null)
		{
			int player = m_ConnectedPlayer.PlayerID;
			if(player >= 0)
			{
				m_View = Singleton<GameViewManager>.Instance.GetFirstPlayerView(player);

				if(m_Focus)
				{
					// Only happens when the view is first found, so the focus object is assigned
					// once for a valid player ID.
					avatar.Player.AssignGameObject(m_Focus.gameObject);
				}
			}
		}

		if(m_MyBody == null)
		{
			m_MyBody = GetComponent<Rigidbody>();
		}
	}

	/// <summary>
	/// Setting the current state again does nothing, so the Sucking timestamps and the signals fire
	/// once per entry.
	/// </summary>
	void ChangeState(State newState)
	{
		if(m_State != newState)
		{
			// change the state
			m_State = newState;
			
			if(m_SuckParticles)
			{
				// Suck particles play only while Idle, when the magnet can take a player.
				if(newState == State.Idle)
				{
					m_SuckParticles.gameObject.SetActive(true);
					m_SuckParticles.Play();
				}
				else
				{
					m_SuckParticles.gameObject.SetActive(false);
				}
			}

			// do state specific code
			switch(newState)
			{
                case State.Idle:
                    if(_rtpc != null)
	                {
	                    _rtpc.StopAndFakeFade();
	                }
                    m_OnIdle.Signal();
                    break;

                case State.Sucking:
                    m_SuckStart = Time.time;
                    m_SuckFixedStart = Time.fixedTime;
                    m_OnSucking.Signal();
                    break;
                case State.Stuck:
                    m_OnStuck.Signal();
                    break;
			}
		}
	}
	
	/// <summary>
	/// Maps the swing stick into the view's flat XZ plane and caps its length at 1; ApplyControls
	/// reads the result in FixedUpdate. It needs m_View and m_SwingInput from ConnectReferences
	/// whenever m_UseControls is set.
	/// </summary>
	private void UpdateControls(float deltaTime)
	{
		// take control of velocity
		if(m_UseControls)
		{
			Vector2 swingDirection = (Vector2)m_SwingInput;
			Vector3 desiredVelocity = m_View.MapInputIntoXZViewFlat(swingDirection, VectorUtils.up3);

			VectorUtils.LimitLength(ref desiredVelocity, 1.0f);
			
			m_DesiredVelocity = desiredVelocity;
		}
	}
	
	/// <summary>
	/// Attaches only when all of these hold: nothing is held and the disable time has passed; the
	/// collider is not under a SlinkyController branch; it belongs to an avatar that is not already
	/// Hanging; and it has its own non-kinematic rigidbody.
	/// </summary>
	private void OnTriggerStay(Collider col)
	{
		if(m_ConnectedBody == null && Time.time > m_DisabledUntil)
		{	
            if (null != BranchRootMarker.GetComponentFromBranchRoot<SlinkyController>(col.transform, false))
			{
				return;
			}

			Avatar player = col.gameObject.GetComponentInParent<Avatar>();

			if(player != null && !player.State.Check(AvatarStateFlag.Hanging))
			{
				Rigidbody body = col.GetComponent<Rigidbody>();
				
				if(body != null && !body.isKinematic)
				{
					// Setting Hanging first stops other magnets from grabbing the same avatar in
					// their own trigger callbacks.
					player.State.Enable(AvatarStateFlag.Hanging);
					
					ChangeState(State.Sucking);
                    
                    if(m_StuckEnable != null)
                    {
                        m_StuckEnable.SetActive(true);
                    }
                    if(m_StuckDisable != null)
                    {
                        m_StuckDisable.SetActive(false);
                    }
					
					// With gravity off, the body moves only through the MovePosition calls in
					// FixedUpdate.
					body.useGravity = false;

                    if (m_ForceKinematic)
                    {
                        m_cachedKinematic = body.isKinematic;
                        body.isKinematic = true;
                    }
					
					// pass the info in
					m_ConnectedBody = body;
					m_ConnectedPlayer = player;
					
					if(m_DisableCollider != null)
					{
						m_DisableCollider.GetComponentsInChildren<Collider>(m_DisableColliders);
						for(int i = 0, iEnd = m_DisableColliders.Count; i < iEnd; ++i)
						{
							// Trigger colliders are left enabled; only solid ones are switched
							// off.
							if(!m_DisableColliders[i].isTrigger)
							{
								m_DisableColliders[i].enabled = false;
							}
						}
					}
					else
					{
						m_DisableColliders.Clear();
					}
					
					
					
					// Must come after m_ConnectedPlayer is set, since ConnectReferences reads the
					// player ID from that field.
					ConnectReferences(m_ConnectedPlayer);
					
					if(m_MyBody != null)
					{
						// The magnet starts from the avatar's incoming velocity, so the swing
						// carries on its motion.
						m_MyBody.velocity = m_ConnectedBody.velocity;
					}
					
					// Removed again in DropIt, so each attach has exactly one listener.
					EventManager.Listen("JumpAttempt", m_ConnectedPlayer.gameObject, JumpAttempt);
				}
			}
		}
	}
	
	/// <summary>
	/// Example: attract point at (0,10,0) with identity rotation, EyeRadius 0.5 and m_RadiusOffset
	/// (0,-1,0) give a target of (0,9.5,0).
	/// </summary>
	private Vector3 GetAvatarTargetPosition()
	{	
		Vector3 targetPosition = m_AttractPosition.transform.position;
        
		if(m_ConnectedPlayer)
		{
			Vector3 radiusPos = (m_ConnectedPlayer.EyeRadius * m_RadiusOffset);
			targetPosition += m_AttractPosition.transform.rotation * radiusPos;
		}
		
		return targetPosition;
	}
	
	// mono behaviour
	
	private void Start()
	{
        if(BootLoader.Booted)
        {
            var soundObject = GetComponent<SoundObject>();
            if(soundObject)
            {
                _rtpc = new ScaleRiseRtpc();
                // Range 0 to 90 matches the pitch angle computed in Update, which lies between 0
                // and 90 degrees.
                _rtpc.Initialise(m_RtpcName, soundObject, 0.0f, 90.0f, m_ScaleRises);
            }
            
            m_rootTransform = gameObject.transform;
            if(m_RootObject != null)
            {
                m_rootTransform = m_RootObject.transform;
            }
            else
            {
                // Climbs while the parent's name contains "Hanging" (ignoring case) but not
                // "HangingPlantJoy", and stops at the first parent that fails.
                while(true)
                {
                    Transform parent = m_rootTransform.parent;
                    
                    if(parent != null 
                        && parent.name.IndexOf("Hanging", StringComparison.InvariantCultureIgnoreCase) >= 0
                        && parent.name.IndexOf("HangingPlantJoy", StringComparison.InvariantCultureIgnoreCase) < 0)
                    { 
                        m_rootTransform = parent;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            
            
            if(m_Focus != null)
            {
                // Focus radius is the distance from the parent times the x scale; for example, a
                // local position of (0,-3,0) at scale 2 gives 6.
                m_Focus.m_radius = this.gameObject.transform.localPosition.magnitude * this.gameObject.transform.lossyScale.x;
                m_Focus.AddStateFlag("PlayerMagnet");
            }
        }
	}

	private void OnEnable()
	{
        if(BootLoader.Booted)
        {
            if(m_SuckParticles != null)
            {
                m_SuckParticles.gameObject.SetActive(true);
                m_SuckParticles.Play();
            }
        }
	}

	private void AddCameraFocus()
	{
		if(m_Focus != null)
		{
			m_Focus.enabled = true;
			m_Focus.m_primary = true;
			m_Focus.m_Influence = m_FocusLocking;
		}
	}
	private void RemoveCameraFocus()
	{
		if(m_Focus != null)
		{
			m_Focus.enabled = false;
		}
	}

	/// <summary>
	/// Per frame while holding, sends the swing angle to the RTPC and moves the eye visuals; while
	/// Disabled, it waits for the timeout.
	/// </summary>
	private void Update()
	{
		if(IsHolding)
		{
			UpdateControls(Time.deltaTime);
			
			Vector3 localPos = this.transform.position - m_rootTransform.position; // obviously in world space
			
			float pitch = 0.0f;
			float verticalDistance = Mathf.Abs(localPos.y);
			
			// Pitch is the angle from vertical of the root-to-magnet offset. For example, an
			// offset of (3,-4,0) gives atan(3/4) ≈ 36.87 degrees. Straight below, or exactly
			// level, gives 0.
			if((localPos.x != 0.0f || localPos.z != 0.0f)
				&& verticalDistance != 0.0f)
			{
				float MagnitudeInXZPlane = Mathf.Sqrt(Mathf.Pow(localPos.x, 2) + Mathf.Pow(localPos.z, 2));
				pitch = Mathf.Atan(MagnitudeInXZPlane/verticalDistance);
				pitch = pitch * Mathf.Rad2Deg;
			}
			else
			{
				pitch = 0.0f;
			}
			
			if(_rtpc != null)
			{
				_rtpc.Update(pitch);
			}
			
			if(m_EyeVisuals)
			{
				// Ratio reaches 1 after 1/m_EyeLerpSpeed seconds (0.25 s at 4). Because each frame
				// lerps from the current position, the eyes close in faster than linearly.
				// m_EyeVisuals is set only on entering Stuck.
				float timeFromStart = Time.time - m_SuckStart;
				float ratio = Mathf.Clamp01(timeFromStart * m_EyeLerpSpeed);
				m_EyeVisuals.transform.position = Vector3.Lerp(m_EyeVisuals.transform.position, GetAvatarTargetPosition(), ratio);
			}
		}
		else if(m_State == State.Disabled)
		{
			// still disabled..?
			if(Time.time >= m_DisabledUntil)
			{
				ChangeState(State.Idle);
			}
		}
	}
	
	private void ApplyControls()
	{
		// and our input		
		float mag = m_DesiredVelocity.magnitude;
		
		// Inputs of length 0.1 or less are treated as no input.
		if(mag > 0.1f)
		{
        	float acceleration = (
                m_MaxAcceleration 
                * transform.lossyScale.y 
                * Time.fixedDeltaTime
            );
            
             Vector3 impulsePoint = m_ImpulseAround.position;
             
             Vector3 directionToImpulse = (impulsePoint - m_MyBody.position).normalized;
             
             // The two cross products strip the input's component along the pivot line. What
             // remains is the tangential direction, with length equal to the sine of the angle
             // between the input and the pivot line.
             Vector3 horizontalDirection = Vector3.Cross(directionToImpulse, m_DesiredVelocity.normalized);
             Vector3 verticalDirection = Vector3.Cross(horizontalDirection, directionToImpulse);
                          
             Vector3 finalVelocity = verticalDirection * mag * m_MaxSpeed * transform.lossyScale.y;
             
			Vector3 velocityChange = finalVelocity - m_MyBody.velocity;
            
            if(velocityChange.magnitude > 0.001f)
            {
                // Limits each step's velocity change to the acceleration budget. For example, with
                // a budget of 1 × 1 × 0.02 = 0.02 and a wanted change of 0.5, scaling is 0.04 and
                // 0.02 is applied. The 0.001 check keeps the division away from tiny values.
                float scaling = Mathf.Min(velocityChange.magnitude, acceleration) / velocityChange.magnitude;
                
                velocityChange *= scaling;
                
                m_MyBody.AddForce(velocityChange, ForceMode.VelocityChange);
            }
		}
	}
	
	private void FixedUpdate()
	{	
		switch(m_State)
		{
		case State.Idle:
			break;
			
		// Sucking: the avatar body copies this body's velocity and is lerped toward the target.
		// Ratio uses fixed time and y scale, so at speed 4 and scale 1 it reaches 1 after 0.25 s.
		case State.Sucking:
		
			Vector3 avatarTargetPosition = GetAvatarTargetPosition();
			
		
			float timeFromStart = Time.fixedTime - m_SuckFixedStart;
			float ratio = Mathf.Clamp01(timeFromStart * m_EyeLerpSpeed * transform.lossyScale.y);
            
            if(m_MyBody)
            {
                m_ConnectedBody.velocity = m_MyBody.velocity;
                m_ConnectedBody.angularVelocity = m_MyBody.angularVelocity;
            }
            
			m_ConnectedBody.MovePosition(Vector3.Lerp(m_ConnectedBody.position, avatarTargetPosition, ratio));
			
			
			// On finishing, the original kinematic flag is restored and the body is snapped to the
			// target. The eye visuals (the LODGroup under the avatar's eye) are detached to world
			// space so Update can slide them.
			if(ratio >= 0.999f)
			{
				// just go to stuck
				ChangeState(State.Stuck);

                if (m_ForceKinematic)
                {
                    m_ConnectedBody.isKinematic = m_cachedKinematic;
                }
				
				// don't need to worry about the avatar transform, 
				// since the player stays still and the eyes have all the motion
				// bit of a leap of faith that will work alright!
				
				m_ConnectedBody.MovePosition(avatarTargetPosition);
									
				m_EyeVisuals = m_ConnectedPlayer.m_Eye.GetComponentInChildren<LODGroup>().transform;
				m_EyeVisuals.SetParent(null);
			}
			
			ApplyControls();
			break;
			
		// Stuck: the avatar body is pinned to the target on every fixed step and follows this
		// body's velocity.
		case State.Stuck:

			ApplyControls();

			Vector3 connectedBodyTarget = GetAvatarTargetPosition();
			
			if(m_MyBody)
			{
				m_ConnectedBody.velocity = m_MyBody.velocity;
				m_ConnectedBody.angularVelocity = m_MyBody.angularVelocity;
			}
			
			m_ConnectedBody.MovePosition(connectedBodyTarget);
			
			break;
		}
	}
	
	/// <summary>
	/// Releases without a jump. Because DropIt cannot start coroutines here, this also resets the
	/// eye visuals and swaps the stuck objects back directly.
	/// </summary>
	private void OnDisable()
	{
        if(BootLoader.Booted)
        {
            DropIt(false);
            
            // enable the physics collider(s), as the restore coroutine does not run while inactive
            for(int i = 0, iEnd = m_DisableColliders.Count; i < iEnd; ++i)
            {
                if(m_DisableColliders[i] != null && !m_DisableColliders[i].isTrigger)
                {
                    m_DisableColliders[i].enabled = true;
                }
            }
            
            if(m_EyeVisuals != null)
            {
                m_EyeVisuals.transform.localPosition = VectorUtils.zero3;
            }
            
            if(m_StuckEnable != null)
            {
                m_StuckEnable.SetActive(false);
            }
            if(m_StuckDisable != null)
            {
                m_StuckDisable.SetActive(true);
            }

            GameFlow.StopListening(this);
        }
	}
	
	// important transitions
	private void DropIt(bool jumping)
	{
		// Does nothing when Idle. In any other state it releases whatever is held and always ends
		// in Disabled.
		if(m_State != State.Idle)
		{	
			if(m_ConnectedBody != null)
			{
				m_ConnectedBody.useGravity = true;

				// Only needed while Sucking, because entering Stuck has already restored the
				// kinematic flag.
				if(m_ForceKinematic && m_State == State.Sucking)
				{
					m_ConnectedBody.isKinematic = m_cachedKinematic;
				}
				
				FixedJoint joint = m_ConnectedBody.gameObject.GetComponent<FixedJoint>();
				
				if(joint != null)
				{
					Destroy(joint);
				}
				
				// A coroutine cannot start on an inactive object, so from OnDisable the velocity
				// handoff is skipped and OnDisable restores the colliders itself.
				if(isActiveAndEnabled)
				{
					// Player and body are passed as arguments because both fields are cleared just
					// below.
					StartCoroutine (PlayerMagnet_DisableAndRestore(m_ConnectedPlayer, m_ConnectedBody, jumping));
				}
				
				if(m_EyeVisuals != null)
				{
					m_EyeVisuals.SetParent(m_ConnectedPlayer.m_Eye.transform);
					if(isActiveAndEnabled)
					{
						StartCoroutine (LerpEyeVisualsBack(m_EyeVisuals));
					}
				}
				m_ConnectedBody = null;
			}
			
			if(m_ConnectedPlayer != null)
			{
				m_ConnectedPlayer.State.Disable(AvatarStateFlag.Hanging);
				
				EventManager.Ignore("JumpAttempt", m_ConnectedPlayer.gameObject, JumpAttempt);
				
				m_ConnectedPlayer = null;
				
				RemoveCameraFocus();
			}
			
			ChangeState(State.Disabled);
			
			// A permanent disable after DropAndDisable, otherwise m_DisableFor seconds from now.
			if(m_DisableAfterDrop)
			{
				m_DisabledUntil = float.MaxValue;
			}
			else
			{
				m_DisabledUntil = Time.time + m_DisableFor;
			}
		}
	}
	
	/// <summary>
	/// With m_ForceKinematic set, jumping cannot release the player.
	/// </summary>
	private void JumpAttempt()
	{
        if(!m_ForceKinematic)
        {
		    DropIt(true);
        }
	}

	
	/// <summary>
	/// Returns the reparented eye visuals to the eye's origin over one second, then sets them
	/// exactly to zero.
	/// </summary>
	private IEnumerator LerpEyeVisualsBack(Transform eyeVisuals)
	{
		float time = 1.0f;
		float start = Time.time;
		float end = start + time;			
		
		while(Time.time < end)
		{
			float ratio = Mathf.Clamp01((Time.time - start) / (time));
			eyeVisuals.transform.localPosition = Vector3.Lerp(m_EyeVisuals.transform.localPosition, VectorUtils.zero3, ratio);
			yield return null;
		}
		
		eyeVisuals.transform.localPosition = VectorUtils.zero3;
	}
	
	/// <summary>
	/// Waits for the fixed-update yield, then gives the released body this magnet's velocity. A
	/// jump adds an upward velocity change of the Jump's m_InitialStrength, or 1 if there is none.
	/// After m_DisableFor seconds it restores the stuck objects and colliders.
	/// </summary>
	private IEnumerator PlayerMagnet_DisableAndRestore(Avatar player, Rigidbody body, bool jumping)
	{
		if(body != null)
		{
			yield return YieldUtils.FixedUpdate;
			
			body.velocity = m_MyBody != null ? m_MyBody.velocity : VectorUtils.zero3;
			
			if(jumping)
			{	
				float mult = 0.0f;
				
				Jump jump = player != null ? player.GetComponentInChildren<Jump>() : null;
				
				if(jump)
				{
					mult = jump.m_InitialStrength;
				}
				else
				{
					mult = 1.0f;
				}
				
				body.AddForce(VectorUtils.up3 * mult, ForceMode.VelocityChange);
				
				if(player != null)
				{
					player.BroadcastMessage("CreatePulse", body.position, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		if(m_StuckEnable)
		{
			m_StuckEnable.SetActive(false);
		}
		
		yield return YieldUtils.Seconds(m_DisableFor);
		
		// Skipped if another player was attached during the wait, so that player's colliders stay
		// disabled.
		if(m_State == State.Idle || m_State == State.Disabled)
		{
			if(m_StuckDisable)
			{
				m_StuckDisable.SetActive(true);
			}
			
			// enable the physics collider(s)
			for(int i = 0, iEnd = m_DisableColliders.Count; i < iEnd; ++i)
			{
				if(!m_DisableColliders[i].isTrigger)
				{
					m_DisableColliders[i].enabled = true;
				}
			}
		}
	}
}
