/*
 * Runs the level exit by pulling up to m_LevelBubbleCount managed bubbles into a spinning, pulsing
 * sphere around this object. A background job moves points on a unit sphere using neighbour
 * repulsion, flattening and curl noise. Update advances time, spin and animator values and
 * switches to the exit camera while the player is inside. FixedUpdate steers each real bubble
 * toward its scaled point. Once exit time passes m_ExitTriggerTime, HandleExit covers the screen
 * and moves to the next level or the main menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

//-------------------------------------------------------------------------
public class LevelExitHandler : MonoBehaviour
{
	/// <summary>
	/// One point of the sphere. m_Position stays on the unit sphere, and m_FinalPosition is its
	/// rotated, pulsed and flattened copy that bubble i aims at.
	/// </summary>
	public class BubbleEffectState
	{
		public Vector3				m_Position;
		public Vector3				m_Velocity;
		public Vector3				m_FinalPosition;
		
		/// <summary>
		/// Six neighbour indices, where -1 marks an empty slot.
		/// </summary>
		public int[]				m_Local = new int[6];
	}

	public int						m_LevelBubbleCount = 400;
	public float					m_EffectRadiusMultiple = 1.0f;
	public float					m_ParticleRadiusMultiple = 2.0f;
	public float					m_FlattenForceScale = 1.0f;
	public float					m_MoveChaos = 0.2f;
	public float					m_MoveDamping = 0.05f;
	public LevelExitCamera			m_Camera = null;
	public Transform				m_EyeHolder = null;
	public GameObject				m_EnableDuringExit = null;

	/// <summary>
	/// Seconds of exit time after which HandleExit starts. It is also the divisor for Excitement
	/// and bubble attraction.
	/// </summary>
	public float					m_ExitTriggerTime = 4.0f;

	/// <summary>
	/// Normalises the grace ratio. The default curves below end one second past it, at 6 s.
	/// </summary>
	const float						m_GracePeriod = 5.0f;
	/// <summary>
	/// Longest smoothed exit time HandleExit waits for when no animation-complete event arrives.
	/// </summary>
	public float					m_ExitTotalTime = 10.0f;

	public float					m_EyeVisualsLerpToSpeed = 1.0f;
	public float					m_EyeVisualsLerpFromSpeed = 10.0f;

	public float					m_CameraEntryTime = 5.0f;
	public float					m_CameraDisengageTime = 1.5f;
	
	/// <summary>
	/// Spin in degrees per second, rising from 200 to 400 over 6 s of exit. Evaluated at 0, it also
	/// sets the pull strength during grace.
	/// </summary>
	public AnimationCurve			m_SpinSpeedByExitTime = new AnimationCurve(
		new Keyframe( 0.0f, 200.0f ),
		new Keyframe( m_GracePeriod+1.0f, 400.0f ) );

	/// <summary>
	/// Sphere radius in world units, shrinking from 5 to 2 as exit time grows.
	/// </summary>
	public AnimationCurve			m_RadiusByExitTime = new AnimationCurve(
		new Keyframe( 0.0f, 5.0f ), 
		new Keyframe( m_GracePeriod+1.0f, 2.0f ) );

	/// <summary>
	/// Vertical scale applied to the target points, going from 1 to 2.
	/// </summary>
	public AnimationCurve			m_PosYScaleByExitTime = new AnimationCurve(
		new Keyframe( 0.0f, 1.0f ), 
		new Keyframe( m_GracePeriod+1.0f, 2.0f ) );

	public float					m_MoveSpeed = 0.25f;

	GameEvent						m_BubbleUp = new GameEvent();
	GameEvent						m_BubbleDown = new GameEvent();
	GameEvent						m_ExitIdle = new GameEvent();
	GameEvent						m_ExitEnd = new GameEvent();
	GameEvent						m_ExitTriggerButton = new GameEvent();
	GameFloatValue					m_BubbleAttract = new GameFloatValue();

	// Running variables.
	bool							m_StartedCredits = false;
	/// <summary>
	/// Set by the rewind event; blocks negative credits speed until credits roll again.
	/// </summary>
	bool							m_RewindStop = false;
	InputMap						m_Input = null;
	InputAxis						m_SpeedControls = null;
	InputButton						m_SkipButton = null;
	Animator						m_Anim = null;
	List< BubbleEffectState >		m_BubbleState = null;
	/// <summary>
	/// Marks an exit that has not started. Any value above m_TotalTime makes TotalExitTime clamp to
	/// 0, and Update overwrites it when the exit begins.
	/// </summary>
	float 							m_ExitStartTime = 1.7014117e+38f;
	SmoothFloat						m_SmoothExitTime = new SmoothFloat( 2.0f, 0.0f );

	bool							m_Running = false;
	bool							m_Exiting = false;
	bool							m_ExitEventHappened = false;
	
	float							m_TotalTime = 0.0f;
	float							m_DeltaTime = 0.0f;
	float 							m_FixedDeltaTime = 0.0f;
	float							m_DropGraceTime = 0.0f;
	float							m_CurrentAngle = 0.0f;

	bool							m_ExpectExitCamera = false;
	bool							m_UsingExitCamera = false;

	Vector3							m_FinalPosition = Vector3.zero;

	SeedRandom						m_RandSrc = null;

	GameView						m_View = null;
	Avatar							m_Avatar = null;
	Transform						m_EyeVisuals = null;
	Coroutine						m_EyeLerp = null;

	//-------------------------------------------------------------------------
	float TotalExitTime
	{
		// Seconds since the exit started, never negative. For example, a total of 12 with a start
		// of 10 gives 2.
		get { return Mathf.Max( m_TotalTime - m_ExitStartTime, 0.0f ); }
	}

	//-------------------------------------------------------------------------
	float SmoothTotalExitTime
	{
		// Smoothed in Update each frame, then read by the curves, the background job and
		// HandleExit.
		get { return m_SmoothExitTime.Value; }
	}

	//-------------------------------------------------------------------------
	void Start()
	{
		if ( BootLoader.Booted )
		{
			InitializeIfNeeded();

			// Builds the points only after boot; otherwise m_BubbleState stays null and no job is
			// registered.
			m_BubbleState = new List< BubbleEffectState >( m_LevelBubbleCount );

			for ( int count = m_LevelBubbleCount, i = 0; i < count; ++i )
			{
				BubbleEffectState	newState = new BubbleEffectState();

				newState.m_Position = Random.onUnitSphere;
				newState.m_FinalPosition = newState.m_Position;
				// Each point's starting velocity comes from curl noise at its own position.
				CurlNoise.OctaveCurl3D( newState.m_Position.x, newState.m_Position.y, newState.m_Position.z, out newState.m_Velocity.x, out newState.m_Velocity.y, out newState.m_Velocity.z, 0.75f, 4 );

				for ( int j = 0; j < 6; ++j )
				{
					// Initialize to a value which won't be picked up
					newState.m_Local[j] = -1;
				}

				m_BubbleState.Add( newState );
			}

			m_FinalPosition = transform.position;
			// Seed string drawn from Unity's random, so the neighbour picks differ per run.
			m_RandSrc = new SeedRandom( ( Random.value * 12345.0f ).ToString() );
			m_TotalTime = 0.0f;
			// Step used by the job until Update writes Time.deltaTime.
			m_DeltaTime = 0.016f;

			// Registers the job with this as owner, which lets OnDisable remove its calls.
			ThreadHandler.CallOnThread( UpdateTargetPositions, this, null );
		}
	}

	//-------------------------------------------------------------------------
	void OnDisable()
	{
		if ( BootLoader.Booted )
		{
			// Releases the movement block only when the exit camera holds it, since InputFilter
			// keeps a set and one unblock would also free a block held elsewhere.
			if ( m_UsingExitCamera && m_EyeVisuals != null )
			{
				InputSystem.Filter.UnblockFilter( "move" );
			}

			ThreadHandler.RemoveThreadCalls( this );
		}
	}

	//-------------------------------------------------------------------------
	void UpdateTargetPositions( JobInterface job )
	{
		// A call tests one random candidate per point, so each list holds the closest candidates
		// seen so far, not the exact nearest six.
		int totalBubbles = m_LevelBubbleCount;

		// Determine the nearest 6 points to us.
		for ( int i = 0; i < totalBubbles; ++i )
		{
			int start = m_RandSrc.Range( totalBubbles );
			// A point never picks itself.
			if ( start != i )
			{
				bool valid = true;
				for ( int j = 0; j < 6 && valid; ++j )
				{
					if ( m_BubbleState[i].m_Local[j] == start )
					{
						valid = false;
					}
				}

				// If this is not a bubble we have already found as a neighbor, use it to find neighbors.
				if ( valid )
				{
					// A valid candidate fills the first empty slot or replaces the first farther
					// stored neighbour, so each index is held in one slot only.
					for ( int j = 0; j < 6; ++j )
					{
						if ( m_BubbleState[i].m_Local[j] == -1 )
						{
							m_BubbleState[i].m_Local[j] = start;
							break;
						}
						else
						{
							// Replace the stored neighbor if this one is closer.
							int oldBestBubble = m_BubbleState[i].m_Local[j];

							// Squared lengths give the same order without square roots.
							Vector3 a = m_BubbleState[i].m_Position - m_BubbleState[start].m_Position;
							Vector3 b = m_BubbleState[i].m_Position - m_BubbleState[oldBestBubble].m_Position;
							if ( a.sqrMagnitude < b.sqrMagnitude )
							{
								m_BubbleState[i].m_Local[j] = start;
								break;
							}							
						}
					}
				}
			}
		}

		// Post process each point.
		Quaternion	currentRotation = Quaternion.Euler( 0.0f, m_CurrentAngle, 0.0f );

		// Evaluated once per call and applied to every point's height below.
		float		flattenOut = m_PosYScaleByExitTime.Evaluate( SmoothTotalExitTime );

		for ( int i = 0; i < totalBubbles; ++i )
		{
			Vector3		localForce = VectorUtils.zero3;
			for ( int j = 0; j < 6; ++j )
			{
				int		neighbour = m_BubbleState[i].m_Local[j];

				// Sometimes points on the edge might not have 6 close bubbles.
				if ( neighbour != -1 )
				{
					Vector3 diff = m_BubbleState[i].m_Position - m_BubbleState[neighbour].m_Position;
					// Repulsion falls with squared distance and is capped at 1. Distance 0.1 gives
					// 1, 0.2 gives 0.25 and 0.5 gives 0.04.
					float forceForPosition = Mathf.Clamp01( 0.01f / diff.sqrMagnitude );
					localForce += forceForPosition * diff.normalized;
				}
			}

			float a = Mathf.Abs( m_BubbleState[i].m_Position.y );
			// A fifth power pulls points toward the equator, weakly near it and strongly near the
			// poles. A height of 0.5 gives 0.03125 and a height of 1 gives 1, each scaled by
			// m_FlattenForceScale.
			a = a * a * a * a * a;
			float yForce = Mathf.Sign( m_BubbleState[i].m_Position.y ) * -a * m_FlattenForceScale;
			localForce.y += yForce;

			float x, y, z;
			Vector3 v = m_BubbleState[i].m_Position * 0.25f;
			// The noise field scrolls over time at a quarter unit per second, so the drift keeps
			// changing.
			CurlNoise.OctaveCurl3D( v.x, v.y + m_TotalTime * 0.25f, v.z, out x, out y, out z, 0.75f, 4 );
			Vector3 curl = new Vector3( x, y, z );
			localForce += curl * m_MoveChaos;

			// Keeps only the part of the force along the surface at this point.
			localForce = VectorUtils.ProjectOntoPlane( localForce, m_BubbleState[i].m_Position );

			// With m_MoveDamping at 0.05, each step keeps 95% of the velocity.
			m_BubbleState[i].m_Velocity *= 1.0f - m_MoveDamping;
			m_BubbleState[i].m_Velocity += m_DeltaTime * localForce * m_MoveSpeed;
			m_BubbleState[i].m_Position += m_DeltaTime * m_BubbleState[i].m_Velocity;
			// Renormalising returns the point to the unit sphere after the step.
			m_BubbleState[i].m_Position = m_BubbleState[i].m_Position.normalized;
			m_BubbleState[i].m_FinalPosition = currentRotation * m_BubbleState[i].m_Position;
			// Pulses the radius between 0.8 and 1.2 at 0.4 cycles per second, a 2.5 s period. Each
			// point gets its own phase from noise on its index.
			m_BubbleState[i].m_FinalPosition *= 1.0f + 0.2f * Mathf.Sin( ( float )Noise.FastRaw1D( ( uint )( i + 76235 ) ) + m_TotalTime * 0.4f * Mathf.PI * 2.0f );
			m_BubbleState[i].m_FinalPosition.y *= flattenOut;
		}
	}

	//-------------------------------------------------------------------------
	IEnumerator LerpEyeVisuals( float lerpSpeed )
	{
		// Let the eyes move towards their home position.
		while ( m_EyeVisuals != null && m_EyeVisuals.localPosition.sqrMagnitude > 1e-6f )
		{
			// Each frame moves a Time.deltaTime * lerpSpeed share of the remaining distance. It
			// stops within 0.001 units or when the visuals are gone.
			m_EyeVisuals.localPosition = Vector3.Lerp(
				m_EyeVisuals.localPosition,
				VectorUtils.zero3,
				Time.deltaTime * lerpSpeed );
			yield return null;
		}
	}

	//-------------------------------------------------------------------------
	void Update()
	{
		InitializeIfNeeded();

		if ( m_StartedCredits &&
			m_SkipButton != null &&
			m_SpeedControls != null )
		{
			if ( m_SkipButton.WasJustPressed )
			{
				AnimationCompleteEvent();
			}
			else
			{
				float	targetSpeed = 3.0f;

				// Scales the axis by 3, then snaps magnitudes under 1 to ±1. Axis 0.2 gives 0.6,
				// then 1, and axis -0.5 gives -1.5. A released axis plays forward, because
				// Mathf.Sign of 0 is 1.
				float	theSpeed = m_SpeedControls.Value * targetSpeed;
				float	theSign = Mathf.Sign( theSpeed );
				if ( Mathf.Abs( theSpeed ) < 1.0f )	// So we don't stop when we release ourselves completely.  Also doesn't need much to push forward.
				{
					theSpeed = theSign;
				}
				// After a rewind event, negative speed becomes a stop rather than playing
				// backward.
				if ( m_RewindStop && theSign < 0.0f )
				{
					theSpeed = 0.0f;
				}
				
				m_Anim.SetFloat( "Speed", theSpeed );
			}
		}

		// Exit handling
		m_TotalTime = m_TotalTime + Time.deltaTime;
		m_DeltaTime = Time.deltaTime;
		m_FixedDeltaTime = Time.fixedDeltaTime;

		// Smooth our total exit time so that its output is nicely 
		// steezy and polite.
		m_SmoothExitTime.SetAndUpdate( m_DeltaTime, TotalExitTime );
		// Spin is in degrees per second, so at 200 a 0.02 s frame adds 4 degrees. The angle is
		// then wrapped into 0 to 360.
		m_CurrentAngle = m_CurrentAngle + m_DeltaTime * m_SpinSpeedByExitTime.Evaluate( SmoothTotalExitTime );
		m_CurrentAngle = Mathf.Repeat( m_CurrentAngle, 360.0f );

		// Excitement!  The verb!  (exiting)/(triggering)
		float	excitement = Mathf.Clamp01( SmoothTotalExitTime / m_ExitTriggerTime );

		// For the bubble animation and the bubble formation animation.
		m_Anim.SetFloat( "Excitement", excitement );

		// Put the bubbles in a state of building.
		float	bubbleAttractionTime = ( SmoothTotalExitTime / m_ExitTriggerTime );
		// Unlike Excitement this is unclamped, so at twice the trigger time it reaches 240.
		m_BubbleAttract.Value = bubbleAttractionTime * 120.0f;

		// Update timing.
		if ( m_Running && !m_Exiting )
		{
			// Exit time counts only once grace is over. During grace the start is held at the
			// large marker, so TotalExitTime stays 0.
			if ( m_DropGraceTime <= 0.0f )
			{
				// If the exit has not started yet, start it now.
				if ( m_ExitStartTime > m_TotalTime )
				{
					// Set once; later frames find it below m_TotalTime and leave it.
					m_ExitStartTime = m_TotalTime;
					m_ExitTriggerButton.Signal();
				}

				// Once we're exiting, swell up and then scale down
				if ( TotalExitTime > m_ExitTriggerTime )
				{
					// Clearing m_Running keeps this block from starting HandleExit twice. The
					// m_Exiting flag set inside HandleExit keeps FixedUpdate steering the bubbles.
					m_Running = false;
					StartCoroutine( HandleExit() );
				}
			}
			else
			{
				m_ExitStartTime = 1.7014117e+38f;
			}

			if ( m_DropGraceTime > 0.0f )
			{
				m_DropGraceTime = m_DropGraceTime - Time.deltaTime;
			}
			else
			{
				m_ExpectExitCamera = true;
			}
		}
		
		// Acts only when the wanted and current camera states differ, so each enter or leave step
		// runs once per switch.
		if ( m_ExpectExitCamera != m_UsingExitCamera )
		{
			// Switch to the exit camera.
			if ( m_ExpectExitCamera )
			{
				if ( m_EyeHolder )
				{
					if ( m_EnableDuringExit != null )
					{
						m_EnableDuringExit.SetActive( true );
					}
					// The eye mesh is reparented with its world position kept, then eased to the
					// holder's origin.
					m_EyeVisuals = m_Avatar.m_Eye.GetComponentInChildren< LODGroup >().transform;
					m_EyeVisuals.SetParent( m_EyeHolder, true );

					if ( m_EyeLerp != null )
					{
						StopCoroutine( m_EyeLerp );
					}
			
					// Let the eyes move towards their home position.
					m_EyeLerp = StartCoroutine( LerpEyeVisuals( m_EyeVisualsLerpToSpeed ) );

					// Movement stays blocked while the eyes are held. The leave branch and
					// OnDisable unblock only when m_EyeVisuals is set, matching this branch.
					InputSystem.Filter.BlockFilter( "move" );
				}

				// Stop the body moving
				m_Avatar.Body.isKinematic = true;

				// Go to this camera to see it all.
				if ( m_Camera != null )
				{
					m_Camera.gameObject.SetActive( true );
					if ( m_View )
					{
						// Entry uses m_CameraEntryTime, and the leave branch pops with
						// m_CameraDisengageTime.
						m_View.PushCamera( m_Camera, m_CameraEntryTime );
					}
				}
			}
			else
			{
				if ( m_EyeVisuals != null )
				{
					if ( m_EnableDuringExit != null )
					{
						m_EnableDuringExit.SetActive( false );
					}
					// m_EyeVisuals keeps its reference, so the ease back to the avatar's eye can
					// run.
					m_EyeVisuals.SetParent( m_Avatar.m_Eye.transform, true );
			
					if ( m_EyeLerp != null )
					{
						StopCoroutine( m_EyeLerp );
					}
			
					// Smooth this back
					m_EyeLerp = StartCoroutine( LerpEyeVisuals( m_EyeVisualsLerpFromSpeed ) );

					InputSystem.Filter.UnblockFilter( "move" );
				}

				// Continue moving.
				m_Avatar.Body.isKinematic = false;

				// Turn off this camera so we can walk again!
				if ( m_Camera != null )
				{
					m_Camera.gameObject.SetActive( false );
					if ( m_View )
					{
						m_View.PopCamera( m_Camera, m_CameraDisengageTime );
					}
				}
			}

			m_UsingExitCamera = m_ExpectExitCamera;
		}
	}

	//-------------------------------------------------------------------------
	void LateUpdate()
	{
	}

	//-------------------------------------------------------------------------
	void FixedUpdate()
	{
		// Bubbles are steered only while running or exiting; after the player leaves, nothing
		// drives them from here.
		if ( m_Running || m_Exiting )
		{
			// Update the positions of the bubbles according to where we want them to go.
			if ( m_DropGraceTime <= 0.0f )
			{
				UpdateBubblePositions();
			}
			else
			if ( m_DropGraceTime > 0.0f )
			{
				UpdateBubblePositionsDuringGrace();
			}
		}
	}

	//-------------------------------------------------------------------------
	void UpdateBubblePositionsDuringGrace()
	{
		// Falls from 1 to 0 as grace runs out. With 2.5 s left of 5 and the default curve value
		// 200, the strength is 100.
		float				graceRatio = m_DropGraceTime / m_GracePeriod;

		List< BubbleInstance >	allBubbles = BubbleManager.Bubbles;
		int					totalBubbles = allBubbles.Count;

		float				notInsaneForce = m_SpinSpeedByExitTime.Evaluate( 0.0f ) * graceRatio;

		// Bubble i is paired with point i, and only the first min(managed count,
		// m_LevelBubbleCount) bubbles are used.
		int					applyingTimes = Mathf.Min( totalBubbles, m_LevelBubbleCount );
		for ( int i = 0; i < applyingTimes; ++i )
		{
			Vector3		pointingVector = m_FinalPosition - allBubbles[i].m_ThreadData.m_CachedPosition;
			// The change is the gap to a velocity of m_FixedDeltaTime * strength toward the
			// centre. Its vertical part is zeroed, so vertical velocity is left alone.
			Vector3		targettedVelocity = pointingVector.normalized * m_FixedDeltaTime * notInsaneForce;
			Vector3		diff = targettedVelocity - allBubbles[i].m_ThreadData.m_CachedVelocity;
			diff.y = 0.0f;
			allBubbles[i].m_Bubble.AddVelocity( diff );
		}
	}

	//-------------------------------------------------------------------------
	void UpdateBubblePositions()
	{
		List< BubbleInstance >	allBubbles = BubbleManager.Bubbles;
		int					totalBubbles = allBubbles.Count;

		float				radius = m_RadiusByExitTime.Evaluate( SmoothTotalExitTime );
		float				currentTorque = m_SpinSpeedByExitTime.Evaluate( SmoothTotalExitTime );

		// Let the points swirl around as things swirl on the object.
		int					applyingTimes = Mathf.Min( totalBubbles, m_LevelBubbleCount );
		int					nearEnd = 0;

		for ( int i = 0; i < applyingTimes; ++i )
		{
			// The target is this object's position plus the point scaled by the current radius.
			Vector3	pointNow = m_FinalPosition + m_BubbleState[i].m_FinalPosition * radius;
			Vector3	pointingVector = pointNow - allBubbles[i].m_ThreadData.m_CachedPosition;
			float	vecMag = pointingVector.magnitude;

			// Target speed equals distance, capped at 100. A bubble 30 units away aims at 30, and
			// one 250 away at 100.
			Vector3	targettedVelocity = pointingVector.normalized * Mathf.Min( vecMag, 100.0f );	// Limit the force so that they don't go crazy fast.
			// (z, 0, -x) is horizontal and perpendicular to the point's offset, giving a swirl
			// about the vertical axis.
			Vector3	tangent = new Vector3( m_BubbleState[i].m_FinalPosition.z, 0.0f, -m_BubbleState[i].m_FinalPosition.x );
			targettedVelocity += tangent * currentTorque * m_FixedDeltaTime * radius;
			// Passes the gap between target and cached velocity rather than the target itself.
			Vector3	deltaVelocity = targettedVelocity - allBubbles[i].m_ThreadData.m_CachedVelocity;

			allBubbles[i].m_Bubble.AddVelocity( deltaVelocity );

			if ( vecMag < 3.0f )
			{
				nearEnd++;
			}
		}
	}

	//-------------------------------------------------------------------------
	public void AnimationCompleteEvent()
	{
		// Ends HandleExit's wait; the skip button raises it too.
		m_ExitEventHappened = true;
	}

	//-------------------------------------------------------------------------
	public void RollCreditsEvent()
	{
		m_StartedCredits = true;
		m_RewindStop = false;
	}

	//-------------------------------------------------------------------------
	public void RewindCreditsEvent()
	{
		m_RewindStop = true;
	}

	//-------------------------------------------------------------------------
	IEnumerator HandleExit()
	{
		// Never cleared, so OnTriggerExit is ignored and FixedUpdate keeps steering from here on.
		m_Exiting = true;
		
		PauseManager.BlockGamePause( this );

		m_Anim.SetBool( "Complete", true );

		m_Avatar.State.Enable( AvatarStateFlag.Exiting );

		m_ExitEnd.Signal();

		// Diminish the volume of the sound that was playing before
		AudioOnTrigger	at = GetComponentInChildren< AudioOnTrigger >();
		if ( at )
		{
			at.DestroyWithFade();
		}

		// Waits for the animation-complete event or for smoothed exit time to reach
		// m_ExitTotalTime, whichever comes first.
		while ( !m_ExitEventHappened && SmoothTotalExitTime < m_ExitTotalTime )
		{
			yield return null;
		}

		// Requests the overlay and waits a frame, then waits until the screen is covered. Only
		// after that is the overlay released and pausing allowed again.
		ScreenOverlayManager.RequestOverlay( this );
		yield return null;
		yield return ScreenOverlayManager.YieldUntilScreenFullyCovered();
		ScreenOverlayManager.ReleaseOverlay( this );
		PauseManager.UnBlockGamePause( this );

		// Check the scene that is currently loaded.
		UnityEngine.SceneManagement.Scene	scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

		// The credits scene returns to the main menu, and a listed level goes to the next level.
		// Any other scene leaves the exit with no scene change.
		if ( scene.name.Equals( BubblesGame.BubblesInstance.m_CreditsLevelName ) )
		{
			PlayStateMk2.Instance.ReturnMainMenuAfterCompleteGame();
		}
		else
		{
			int	numLevelNames = BubblesGame.BubblesInstance.m_LevelNames.Length;
			bool	hasNotFound = true;

			for ( int i = 0; i < numLevelNames && hasNotFound; ++i )
			{
				if ( scene.name.Equals( BubblesGame.BubblesInstance.m_LevelNames[i] ) )
				{
					PlayStateMk2.Instance.GotoNextLevel();
					hasNotFound = false;
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	void OnTriggerEnter( Collider other )
	{
		// Only a player entry while not running sets up the exit.
		if ( other.CompareTag( "Player" ) &&
			!m_Running )
		{
			m_View = GameViewManager.GetPlayerViewFromGameObject( other.gameObject );
			m_View.Player.AssignGameObject( gameObject );

			m_Avatar = other.GetComponentInParent< Avatar >();
			m_Avatar.State.Enable( AvatarStateFlag.StartExit );

			m_BubbleUp.Signal();
			m_ExitIdle.Signal();
			// Zero grace lets the next Update start the exit clock at once.
			m_DropGraceTime = 0.0f;	// No grace, immediate transition.
			m_ExpectExitCamera = true;
			m_Running = true;
		}
	}

	//-------------------------------------------------------------------------
	void OnTriggerExit( Collider other )
	{
		// Leaving undoes the start only before HandleExit has begun.
		if ( !m_Exiting &&
			other.CompareTag( "Player" ) )
		{
			m_ExpectExitCamera = false;
			m_Running = false;
			m_BubbleDown.Signal();

			m_Avatar.State.Disable( AvatarStateFlag.StartExit );
		}
	}

	//-------------------------------------------------------------------------
	void OnDrawGizmosSelected()
	{
		// Draws only when the point list is complete, so it is skipped before Start builds it.
		if ( m_BubbleState != null &&
			m_BubbleState.Count == m_LevelBubbleCount )
		{
			int		count = m_LevelBubbleCount;

			float	radius = m_RadiusByExitTime.Evaluate( SmoothTotalExitTime );

			for ( int i = 0; i < count; ++i )
			{
				Gizmos.color = Color.green;
				Gizmos.DrawLine( m_FinalPosition + m_BubbleState[i].m_FinalPosition * radius, m_FinalPosition + m_BubbleState[i].m_FinalPosition * ( radius + 1.0f ) );

				for ( int j = 0; j < 6; ++j )
				{
					int neighbour = m_BubbleState[i].m_Local[j];

					if ( neighbour != -1 )
					{
						Gizmos.DrawLine( m_FinalPosition + m_BubbleState[i].m_FinalPosition * radius, m_FinalPosition + m_BubbleState[neighbour].m_FinalPosition * radius );
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	void InitializeIfNeeded()
	{
		// Get any required dependencies into register
		if ( m_Input == null )
		{
			// Cached lazily from Start and Update; the credits controls in Update are skipped
			// while either input is missing.
			m_Input = GetComponent< InputMap >();
			m_SpeedControls = m_Input.GetInput< InputAxis >( "Speed" );
			m_SkipButton = m_Input.GetInput< InputButton >( "Skip" );
		}

		if ( m_Anim == null )
		{
			m_Anim = GetComponent< Animator >();
		}
	}
}
