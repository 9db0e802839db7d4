/*
 * Drives an orbiting third-person camera from a claimed player's look stick and focus data.
 * ValidateReferences connects the input map and registers OnClaimed/OnReleased, and UpdateState
 * does work only while that map is claimed and the game is not paused. Each update smooths the
 * focus position and drags an anchor behind it to pick a facing. It then turns stick input, threat
 * locking and idle auto-tracking into spin and pitch angles in radians, kept across frames, and
 * blends toward rails and cutscenes. Finally it builds a pose, corrects it for collisions and
 * writes it to the transform.
 */
using UnityEngine;
using System;
using XInputDotNetPure;
using System.Xml.Serialization;
using System.Linq;
using Discord;

public class ThirdPersonCameraMk4 : CameraMonoBehaviour
{
	/// <summary>
	/// Becomes true only once ConnectReference succeeds, after which ValidateReferences does
	/// nothing, so the claim callbacks are registered a single time.
	/// </summary>
	bool 					m_valid = false;
	InputAxis2D 			m_LookInput = null;
	InputMap				m_InputSet = null;
	
	/// <summary>
	/// Target orbit angles in radians describing the direction from the focus to the camera;
	/// UpdateState rewrites both at the end of every active frame.
	/// </summary>
	float 					m_TargetPitchAngle = 0f;
	float 					m_TargetSpinAngle = 0f;
	float 					m_Age = 0f;
	float 					m_RailPitchInput = 0f;
	float					m_RailSpinInput = 0f;
	/// <summary>
	/// Seconds since the ground-plane speed of the focus last exceeded 0.2; auto-tracking reads it
	/// to tell a moving player from a stopped one.
	/// </summary>
	float 					m_timeSinceMoved = 0f;
	bool 					m_SuspendAngleChanges = false;
	bool					m_RailActive = false;
	bool 					m_CutsceneActive = false;
	/// <summary>
	/// Set by CalcFloorPitchAngRads when its first downward probe hits; read by the falling pitch
	/// nudge and by GetOffsetFromAngles.
	/// </summary>
	bool 					m_OnGround = false;

	/// <summary>
	/// These start at MaxValue so the idle-wait tests already pass before the first activation;
	/// OnCameraActivation resets them to zero.
	/// </summary>
	float 					m_timeSincePitchInput = float.MaxValue;
	float 					m_timeSinceSpinInput = float.MaxValue;
	SmoothPosition 			m_SmoothFocusPosition = new SmoothPosition(3.0f);
	SmoothDirection 		m_SmoothFocusOffset = new SmoothDirection(3.0f);
	SmoothOmniDirection 	m_SmoothGroundNormal = new SmoothOmniDirection(3.0f);
	SmoothDirection 		m_SmoothLookDirection = new SmoothDirection(3.0f);
	SmoothDirection 		m_SmoothLookDirectionWithPitch = new SmoothDirection(3.0f);
	SmoothFloat 			m_SmoothFloorPitch = new SmoothFloat(0.5f);
	SmoothFloat 			m_SmoothDistance = new SmoothFloat(0.5f);
	SmoothFloat 			m_SmoothDeadzone = new SmoothFloat(1.0f);
	SmoothFloat 			m_SecondaryBlend = new SmoothFloat(1.5f);
	SmoothPosition			m_SmoothSecondaryPosition = new SmoothPosition(1.0f);
	/// <summary>
	/// Anchor point dragged behind the smoothed focus; the look direction is recomputed only on
	/// frames when the focus gets further from it than the deadzone radius.
	/// </summary>
	Vector3 				m_DirectionDragPos = VectorUtils.zero3;
	Vector3 				m_LookDirection = VectorUtils.zero3;
	SmoothFloat 			m_RailBlendAmount = new SmoothFloat(0.7f);
	SmoothFloat 			m_CutsceneBlendAmount = new SmoothFloat(0.7f);

	/// <summary>
	/// Set on claim and cleared on release only if it still refers to this camera; the static
	/// console commands do nothing while it is null.
	/// </summary>
	static ThirdPersonCameraMk4	s_Instance = null;

	public float 			m_XInputScale = 3.0f;
	public float			m_YInputScale = 2.0f;
	public float 			m_FieldOfViewDegs = 60.0f;
	public float  			m_CameraMoveRate = 4.0f;
	public float 			m_ThreatTriggerDistance = 10f;
	public float 			m_LookDeadZone = 0.2f;
	public float 			m_InitialFocusTrackingRate = 20.0f;
	public float 			m_FocusTrackingRate = 1.0f;
	public float 			m_InitialLookDirectionRate = 20.0f;
	public float			m_LookDirectionRate = 3.0f;
	public float 			m_PitchAutoTrackWaitTime = 3.0f;
	public float 			m_SpinAutoTrackWaitTime = 3.0f;
	public float 			m_DistanceTrackingRate = 0.5f;
	public float 			m_FloorTrackingRate = 9.0f;
	public float 			m_SpinSpeedLimitDegsPerSec = 45.0f;
	public float 			m_RailSpinLimitDegsPerSec = 60f;
	public float 			m_RailSpinRate = 5f;
	public float 			m_HardRailBlendParam = 0.05f;
	public float 			m_HardRailStickRange = 1.5f;
	public float 			m_PitchCorrectSpeedDegsPerSec = 5.0f;
	/// <summary>
	/// Extra camera distance added to WeightedPrimaryRadius, keyed by bubble count: for example 0
	/// bubbles gives 1 and 40 gives 4.
	/// </summary>
	public AnimationCurve 	m_DistanceByBubbleCount = new AnimationCurve(new Keyframe[]{new Keyframe(0, 1f), new Keyframe(1, 1.5f), new Keyframe(2, 2f), new Keyframe(40, 4f), new Keyframe(1000, 5f)});
	/// <summary>
	/// Radius the focus may wander from m_DirectionDragPos before the facing is recomputed: 0.5 for
	/// up to one bubble, rising to 2.0 at 40.
	/// </summary>
	public AnimationCurve	m_DeadzoneRadiusWithBubbleCount = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0.5f), new Keyframe(1, 0.5f), new Keyframe(40, 2.0f), new Keyframe(1000, 3.0f) });
	public float 			m_RailDecreaseInputRate = 1f;

	public float 			m_VelocityPitchScale = 0.001f;
	public float 			m_SphereCastRadius = 0.4f;
	public float 			m_FocusUpOffset = 0.5f;
	public float 			m_DefaultNearClip = 0.25f;
	public float			m_SafeNearClip = 0.1f;
	public float 			m_FocusTargetLockSpeed = 0.2f;
	[HorizontalLine("---Basic Params", 3f)]
	public LayerMask 		m_RaycastTestSet = new LayerMask();
	public float 			m_framingPitchDegs = 0f;
	[Range(0f, 1f)]
	public float 			m_Syrup = 1.0f;

	[HorizontalLine("---Motion Limits", 3f)]
	public float 			m_pitchSettleAngleDegs = 10.0f; 
	public float 			m_pitchMaxDegs = 55.0f;
	public float 			m_pitchMinDegs = -75.0f;
	/// <summary>
	/// Together with the smoothing width below, these form a soft lower pitch limit that applies
	/// only while on the ground, in GetOffsetFromAngles.
	/// </summary>
	public float 			m_pitchCameraPositionMinDegs = -10.0f;
	public float 			m_pitchCameraPositionSmoothingDegs = 10.0f;
	public float 			m_floorPitchMinDegs = -10.0f;
	public float			m_floorPitchMaxDegs = 10.0f;
	/// <summary>
	/// The focus height is raised to at least this value wherever it is read.
	/// </summary>
	public float			m_WaterHeight =-1.0f;

	/// <summary>
	/// Runs through the callback registered in ValidateReferences, so m_InputSet is already
	/// connected when this fetches the Look axis.
	/// </summary>
	protected void OnClaimed(PlayerSession player)
	{
		s_Instance = this;
		m_LookInput = m_InputSet.GetInput<InputAxis2D>("Look");		
	}

	protected void OnReleased()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
		m_LookInput = null;
	}

	/// <summary>
	/// Retries each call until the input map connects, so UpdateState can call it every frame at
	/// little cost once it has succeeded.
	/// </summary>
	void ValidateReferences()
	{
		if (!m_valid)
		{
			bool valid = true;
			valid &= ConnectReference(ref m_InputSet);
			
			if (valid)
			{
				m_InputSet.AddPlayerCallbacks(OnClaimed, OnReleased);								
			}
			
			m_valid = valid;
		}		
	}

	void Start()
	{
		ValidateReferences();
	}

	/// <summary>
	/// Seeds every smoother and angle from where the camera already is, so the first frame does not
	/// jump. Distance is capped at WeightedPrimaryRadius, and zeroed timers make auto-tracking wait
	/// its full delays.
	/// </summary>
	public override void OnCameraActivation()
	{
		m_timeSinceSpinInput = 0f;
		m_timeSincePitchInput = 0f;
		m_timeSinceMoved = 0f;
		m_Age = 0f;

		FocusFollow.UpdateFocusData();
		Vector3 focusPosition = FocusFollow.WeightedPrimaryPosition;
		focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
		m_SmoothFocusPosition.SetNow(focusPosition);

		Vector3 directionFromFocus = transform.position - focusPosition;
		MathUtils.CalcAnglesFromDir(directionFromFocus, ref m_TargetSpinAngle, ref m_TargetPitchAngle);
		m_SmoothDistance.SetNow(Mathf.Min(directionFromFocus.magnitude, FocusFollow.WeightedPrimaryRadius));
		m_SmoothFocusOffset.SetNow(directionFromFocus.normalized);
		m_SmoothLookDirectionWithPitch.SetNow(-directionFromFocus.normalized);
		m_LookDirection = VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized;
		m_SmoothLookDirection.SetNow(m_LookDirection);
		m_DirectionDragPos = focusPosition;
		m_SecondaryBlend.SetNow(0.0f);
		m_OnGround = false;

	}
	/// <summary>
	/// While this flag is set, UpdateState discards all angle changes and keeps the idle timers at
	/// zero.
	/// </summary>
	public override void EnterBlendTree()
	{
		m_SuspendAngleChanges = true;
	}
	public override void ExitBlendTree()
	{
		m_SuspendAngleChanges = false;
	}

	/// <summary>
	/// Snaps the desired facing to the camera's current flat forward and moves the drag anchor to
	/// the smoothed focus. Afterwards the anchor must travel a full deadzone radius before the
	/// facing changes again.
	/// </summary>
	void ResetLookDirection()
	{
		Vector3 focusPosition = m_SmoothFocusPosition.Value;
		focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
		
		m_LookDirection = VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized;
		m_SmoothLookDirection.SetNow(m_LookDirection);
		m_DirectionDragPos = focusPosition;
	}

	/// <summary>
	/// Rebuilds angles and smoothers from the current transform after leaving a hard-fixed rail.
	/// Floor pitch is subtracted because UpdateState adds it back when building the pose.
	/// </summary>
	void SetBlendVariablesFromCurrentTransform()
	{
		m_timeSinceSpinInput = 0f;
		m_timeSincePitchInput = 0f;
		m_timeSinceMoved = 0f;

		m_LookDirection = VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized;
		m_SmoothLookDirection.SetNow(m_LookDirection);
		m_DirectionDragPos = m_SmoothFocusPosition.Value;

		Vector3 directionFromFocus = transform.position - m_SmoothFocusPosition.Value;
		MathUtils.CalcAnglesFromDir(directionFromFocus, ref m_TargetSpinAngle, ref m_TargetPitchAngle);
		m_TargetPitchAngle -= m_SmoothFloorPitch.Value;
		m_SmoothFocusOffset.SetNow(directionFromFocus);
		m_SmoothLookDirectionWithPitch.SetNow(-directionFromFocus);
		m_SmoothDistance.SetNow(directionFromFocus.magnitude);
		m_contactDistance.SetNow(directionFromFocus.magnitude);
		
		m_SecondaryBlend.SetNow(0.0f);
	}

	/// <summary>
	/// Orbit angles describe the direction from the focus to the camera, so the look direction is
	/// negated first to get the spin that places the camera behind it.
	/// </summary>
	private float GetSpinAngleFromLookDirection(Vector3 lookDir)
	{
		float pitchAngle = 0f;
		float spinAngle = 0f;

		Vector3 dir = - lookDir;
		MathUtils.CalcAnglesFromDir(dir, ref spinAngle, ref pitchAngle);

		return spinAngle;
	}
	

	/// <summary>
	/// Per-frame pipeline: smooth the focus and update the facing anchor, set the distance, measure
	/// the floor slope, turn stick input into angles, apply auto-tracking and rail pulls, build and
	/// collide the pose, then advance the rail and cutscene blends.
	/// </summary>
	public override void UpdateState()
	{
		ValidateReferences();

		if (!PauseManager.IsGamePaused && m_valid && m_InputSet.IsClaimed)
		{
			m_InputSet.Player.FocusFollow.UpdateFocusData();
			
			PlayerData prefs = m_InputSet.Player.Prefs;
			bool invertCameraY = prefs.GetBool("invertCameraY");
			float sensX = prefs.GetFloat("cameraSensitivityX");
			float sensY = prefs.GetFloat("cameraSensitivityY");

			int bubbleCount = m_InputSet.Player.Data.GetInt("CurrentBubbleCount");

			DSphere secondaryFocus = default(DSphere);
			
			bool usingGlobalSecondaryFocus = CameraFocusFollowModule.GetGlobalSecondaryFocus(m_InputSet.Player.FocusFollow.WeightedPrimaryPosition, m_ThreatTriggerDistance, out secondaryFocus);

			//Adjust the sprint followiness based on bubble count. When you have more bubbles the camera pulls further away and does not rotate as quickly for new look direction

			float deadzoneRadius = m_DeadzoneRadiusWithBubbleCount.Evaluate((float)bubbleCount);
			float targetDistance = m_DistanceByBubbleCount.Evaluate((float)bubbleCount);

			// The rates ease from their initial to their settled values over the first 8 seconds
			// of m_Age; at age 4, for example, SmoothStep(20, 1, 0.5) gives 10.5.
			float focusTrackingRate = Mathf.SmoothStep(m_InitialFocusTrackingRate, m_FocusTrackingRate, Mathf.Min(1f, m_Age/8f));
			float lookDirectionRate = Mathf.SmoothStep(m_InitialLookDirectionRate, m_LookDirectionRate, Mathf.Min(1f, m_Age/8f));

			m_Syrup = MusicSync.Instance.m_BodgyCameraSyrup;

			m_SmoothFocusOffset.SetTrackingRate(m_CameraMoveRate * m_Syrup);
			m_SmoothLookDirectionWithPitch.SetTrackingRate(m_CameraMoveRate * m_Syrup);
			m_SmoothFocusPosition.SetTrackingRate(focusTrackingRate * m_Syrup);
			m_SmoothLookDirection.SetTrackingRate(lookDirectionRate * m_Syrup);
			m_SmoothFloorPitch.SetTrackingRate(m_FloorTrackingRate * m_Syrup);
			m_SmoothDistance.SetTrackingRate(m_DistanceTrackingRate * m_Syrup);

			deadzoneRadius = m_SmoothDeadzone.SetAndUpdate(Time.deltaTime, deadzoneRadius);
			Vector3 focusPosition = m_InputSet.Player.FocusFollow.WeightedPrimaryPosition;
			focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
			
			Vector3 trackingPosition = m_SmoothFocusPosition.SetAndUpdate(Time.deltaTime, focusPosition);

			// Example: with a 0.5 deadzone and the anchor 2 units behind, the anchor moves 1.5
			// along the offset so it stays exactly 0.5 behind; its height is snapped to the focus.
			Vector3 dragOffset = trackingPosition - m_DirectionDragPos;
			if (dragOffset.magnitude > deadzoneRadius)
			{				
				Vector3 drag = dragOffset.normalized * (dragOffset.magnitude - deadzoneRadius);
				m_DirectionDragPos += drag;
				m_DirectionDragPos.y = trackingPosition.y;

				// The new facing runs from the camera toward the focus, flattened onto the ground
				// plane and then tilted toward the direction of travel.
				Vector3 towardPlayerDir = VectorUtils.ProjectOntoPlane(focusPosition - transform.position, VectorUtils.up3).normalized;

				//Bialse the direction towards the player a little towards (where the player has gone) when we are switching look direction (looking away from whereever the player currently is)
				towardPlayerDir = (towardPlayerDir + (dragOffset.normalized * 0.2f)).normalized;

				
				m_LookDirection = VectorUtils.ProjectOntoPlane(towardPlayerDir, VectorUtils.up3).normalized;
				float spinAngle = GetSpinAngleFromLookDirection(m_LookDirection);
				
				// A trial pose at the new spin is probed with whisker rays, and any nonzero bias
				// shifts the spin by that many radians before it is handed to the look smoother.
				CamPosRot camState = CalculateState(trackingPosition, spinAngle, m_TargetPitchAngle, (float)m_SmoothFloorPitch, secondaryFocus);
				float rayBias = CheckWhiskersForSpin(camState);
				
				
				if (Mathf.Abs(rayBias) > 0f)
				{
					Vector3 adjustedDir = MathUtils.CalcDirFromAngles(rayBias + spinAngle, 0f);
					m_LookDirection = -adjustedDir;
				}
				
				m_SmoothLookDirection.Value = m_LookDirection;
			}

			// Chase-style following ignores the bubble curve and uses a fixed 5.
			if (m_InputSet.Player.FocusFollow.IsChaseStyle)
			{
				targetDistance = 5f;
			}

			float distanceInBubbles = m_InputSet.Player.FocusFollow.WeightedPrimaryRadius + targetDistance;

			// On soft rails the distance eases toward the rail's player distance as the rail blend
			// approaches 1.
			if (CameraRail.IsRailActive && CameraRail.Constraint != CameraRail.ConstraintType.HardFixed)
			{
				distanceInBubbles = Mathf.SmoothStep(distanceInBubbles, CameraRail.PlayerDistance, m_RailBlendAmount.Value);
			}

			m_SmoothSecondaryPosition.SetAndUpdate(Time.deltaTime, secondaryFocus.position);
			m_SmoothDistance.SetAndUpdate(Time.deltaTime, distanceInBubbles);
			m_SmoothLookDirection.Update(Time.deltaTime);

			// These are converted to radians. Max/Min keep the clamp range
			// valid even if the inspector values get swapped.
			float pitchMaxRads = Mathf.Deg2Rad * Mathf.Max(m_pitchMaxDegs, m_pitchMinDegs);
			float pitchMinRads = Mathf.Deg2Rad * Mathf.Min(m_pitchMaxDegs, m_pitchMinDegs);

			Vector3 lastNormal = m_SmoothGroundNormal;
			

			// Probes the ground ahead along the flat forward in 2-unit steps; this also sets
			// m_OnGround and returns the averaged ground normal through lastNormal.
			m_SmoothFloorPitch.Value = CalcFloorPitchAngRads(trackingPosition, VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized, ref lastNormal, 2f);
			m_SmoothFloorPitch.Update(Time.deltaTime);
			

			m_SmoothGroundNormal.Value = lastNormal;
			m_SmoothGroundNormal.Update(Time.deltaTime);
			lastNormal = m_SmoothGroundNormal;
			float floorPitch = m_SmoothFloorPitch;

						
			Vector3 velocity = m_InputSet.Player.FocusFollow.RawVelocity;
			// Speed is measured in the plane of the smoothed ground normal, so motion along a
			// slope counts and motion into it does not.
			Vector3 horizVelocity = VectorUtils.ProjectOntoPlane(velocity, lastNormal);
			float speed = horizVelocity.magnitude;


			if (speed > 0.2f)
			{
				m_timeSinceMoved = 0f;
			}
			else
			{
				m_timeSinceMoved += Time.deltaTime;
			}

			// Stick deflection becomes a per-frame angle step in radians, scaled by frame time,
			// axis scale, syrup and user sensitivity; the invert preference flips the pitch sign.
			float rawSpinScaled = m_LookInput.Value.x * Time.deltaTime * m_XInputScale * m_Syrup * sensX;
			float rawPitchScaled = -m_LookInput.Value.y * Time.deltaTime * m_YInputScale * m_Syrup * sensY * (invertCameraY ? -1.0f : 1.0f);
			

			// The threshold is scaled by frame time just like the input, so time cancels out: with
			// scale 3 and syrup and sensitivity at 1, stick x must exceed about 0.067.
			float deadZoneSpeed = m_LookDeadZone * Time.deltaTime;

			if (Mathf.Abs(rawSpinScaled) > deadZoneSpeed) // check for input
			{
				m_timeSinceSpinInput = 0.0f;
			}
			else
			{
				rawSpinScaled = 0f;
				m_timeSinceSpinInput += Time.deltaTime;
			}
			if (Mathf.Abs(rawPitchScaled) > deadZoneSpeed) // check for input
			{
				m_timeSincePitchInput = 0.0f;
			}
			else
			{
				rawPitchScaled = 0f;
				m_timeSincePitchInput += Time.deltaTime;
			}

			// A nearby threat overrides the stick: spin and pitch turn toward the direction from
			// the threat to the focus, capped per frame. For example, 1/60 s × 3 × 1 × 0.2 gives
			// 0.01 rad. Timers are set to the wait times so the idle tests pass.
			if (usingGlobalSecondaryFocus)
			{
				Vector3 dif = trackingPosition - secondaryFocus.position;
				float spinAngle = 0f;
				float pitchAngle = 0f;
				MathUtils.CalcAnglesFromDir(dif, ref spinAngle, ref pitchAngle);

				rawSpinScaled = MathUtils.CalcMinAngleDif(m_TargetSpinAngle, spinAngle);

				float lockLimit = Time.deltaTime * m_XInputScale * m_Syrup * m_FocusTargetLockSpeed;
				rawSpinScaled = Mathf.Clamp(rawSpinScaled, -lockLimit, lockLimit);

				rawPitchScaled = pitchAngle - m_TargetPitchAngle;

				float pitchLockLimit = Time.deltaTime * m_YInputScale * m_Syrup * m_FocusTargetLockSpeed;
				rawPitchScaled = Mathf.Clamp(rawPitchScaled, -pitchLockLimit, pitchLockLimit);

				m_timeSincePitchInput = m_PitchAutoTrackWaitTime;
				m_timeSinceSpinInput = m_SpinAutoTrackWaitTime;
			}
			else
			{
				// While falling in the air without PlayerMagnet, pitch gains a nudge per frame,
				// not scaled by time: an up speed of -10 gives 10 × 2 × 0.001 = 0.02 rad.
				if (!m_OnGround && !m_InputSet.Player.FocusFollow.HasStateFlag("PlayerMagnet"))
				{
					float upSpeed = Vector3.Dot(m_InputSet.Player.FocusFollow.RawVelocity, transform.up);

					if (upSpeed < 0f)
					{
						rawPitchScaled -= upSpeed * m_YInputScale * m_VelocityPitchScale;
						m_timeSincePitchInput = m_PitchAutoTrackWaitTime;
					}

				}
			}
			// Zeroed timers here also hold off auto-tracking, so it waits its full delay after
			// angle changes resume.
			if (m_SuspendAngleChanges)
			{
				rawSpinScaled = 0f;
				rawPitchScaled = 0f;

				m_timeSinceSpinInput = 0f;
				m_timeSincePitchInput = 0f;
			}

			float spin = m_TargetSpinAngle + rawSpinScaled;
			// Pitch is limited to the inspector range, by default -75 to 55 degrees.
			float pitch = Mathf.Clamp(m_TargetPitchAngle + rawPitchScaled, pitchMinRads, pitchMaxRads);

			// Pitch settles only after pitch input has been idle long enough and while the player
			// moved within the last 0.2 seconds, at up to 5 degrees per second.
			if (m_timeSincePitchInput >= m_PitchAutoTrackWaitTime && m_timeSinceMoved < 0.2f)
			{
				
				float pitchTrackingAngle = m_pitchSettleAngleDegs * Mathf.Deg2Rad;

				if (m_InputSet.Player.FocusFollow.HasStateFlag("PlayerMagnet"))
				{
					pitchTrackingAngle = 0f;
				}

				float pitchTrackDif = pitchTrackingAngle - pitch;

				float pitchDiffLimit =  m_PitchCorrectSpeedDegsPerSec * Mathf.Deg2Rad * Time.deltaTime;
				pitchTrackDif = Mathf.Clamp(pitchTrackDif, -pitchDiffLimit, pitchDiffLimit);
				pitch += pitchTrackDif;
			}


			// Spin drifts toward the smoothed look direction at up to 45 degrees per second only
			// when spin input has been idle and the player is moving. It is scaled by one minus
			// the rail blend, so a fully blended rail takes over spin.
			if (m_timeSinceSpinInput >= m_SpinAutoTrackWaitTime)
			{
				if (m_timeSinceMoved < 0.2f)
				{
					float driftBlend = Mathf.Clamp01((horizVelocity.magnitude - 1f)/3f);
					driftBlend *= driftBlend;

					float spinTrackingAngle = GetSpinAngleFromLookDirection(m_SmoothLookDirection.Value);
					float dif = MathUtils.CalcMinAngleDif(spin, spinTrackingAngle);

					float limit = m_SpinSpeedLimitDegsPerSec * Time.deltaTime * Mathf.Deg2Rad;

					dif = Mathf.Clamp(dif, -limit, limit);
					spin += dif * (1f - m_RailBlendAmount.Value);
				}
				else
				{
					ResetLookDirection();
				}

				// On soft rails spin turns toward the direction from the focus to the rail camera,
				// with the step of difference × rate × frame time capped at 60 degrees per second
				// and weighted by the rail blend.
				if (CameraRail.IsRailActive && CameraRail.Constraint != CameraRail.ConstraintType.HardFixed)
				{
					Vector3 toRailDir = (CameraRail.CameraPosition - trackingPosition).normalized;
					float railSpin = 0f;
					float railPitch = 0f;
					MathUtils.CalcAnglesFromDir(toRailDir, ref railSpin, ref railPitch);
					

					float dif = MathUtils.CalcMinAngleDif(spin, railSpin);
					float limit = m_RailSpinLimitDegsPerSec * Time.deltaTime * Mathf.Deg2Rad;

					dif = Mathf.Clamp(dif * m_RailSpinRate * Time.deltaTime, -limit, limit);

					spin += dif * m_RailBlendAmount.Value;
				}

						


			}
			else
			{
				ResetLookDirection();
			}

			// Pitch plus floor pitch is held within 80 degrees of level, so the look direction
			// never becomes vertical.
			float pitchWithFloor = Mathf.Clamp(pitch + floorPitch, -0.5f * Mathf.PI + 10f * Mathf.Deg2Rad, 0.5f * Mathf.PI - 10f * Mathf.Deg2Rad);
			Vector3 lookDirectionWithPitch = (-1f * MathUtils.CalcDirFromAngles(spin, pitchWithFloor));
			// The position offset goes through GetOffsetFromAngles, which can soften low pitch on
			// the ground, while the look direction above uses the unsoftened pitch.
			Vector3 offsetFinal = GetOffsetFromAngles(spin, pitch, floorPitch);
			
			m_SmoothLookDirectionWithPitch.Value = lookDirectionWithPitch;
			m_SmoothLookDirectionWithPitch.Update(Time.deltaTime);
			
			m_SmoothFocusOffset.Value = offsetFinal;
			m_SmoothFocusOffset.Update(Time.deltaTime);

			// A blended-in cutscene takes over the stored angles unless a rail dominates, so the
			// orbit resumes from the cutscene's view when it releases.
			if (!(CameraRail.IsRailActive && m_RailBlendAmount.Value > 0.05f))
			{
				if (CutsceneCamera.IsCutsceneActive && m_CutsceneBlendAmount.Value > 0.05f)
				{
					Vector3 dirFromCutscene = -(CutsceneCamera.CameraRotation.Forward());
					MathUtils.CalcAnglesFromDir(dirFromCutscene, ref spin, ref pitch);
				}
			}
	

			m_TargetPitchAngle = pitch;
			m_TargetSpinAngle = spin;

			// The pose uses the smoothed offset and look direction at the smoothed distance, not
			// the angles just computed directly.
			CamPosRot camPosRot = CalculateState(trackingPosition, m_SmoothFocusOffset, m_SmoothLookDirectionWithPitch, secondaryFocus);
			Vector3 camPos = camPosRot.position;
			Quaternion camRot = camPosRot.rotation;
			
			// The collision test starts from a point raised m_FocusUpOffset above the focus.
			bool corrected = CorrectForCollisions(trackingPosition + VectorUtils.up3*m_FocusUpOffset, ref camPos, ref camRot, m_RaycastTestSet, m_SphereCastRadius);

			if (corrected)
			{
				ApplyClippingPlanes( m_DefaultNearClip, 10000f);
			}
			else
			{
				ApplyClippingPlanes(m_SafeNearClip, 10000f);
			}

			// On a hard-fixed rail the stick shifts the focus sideways and vertically by up to
			// m_HardRailStickRange. Stronger deflection is taken at once and weaker deflection is
			// lerped toward, so a released stick eases back instead of snapping.
			if (m_RailActive && CameraRail.Constraint == CameraRail.ConstraintType.HardFixed)
			{
				trackingPosition = m_InputSet.Player.FocusFollow.WeightedPrimaryPosition;

				float spinSpeed = m_LookInput.Value.x;
				
				if (Mathf.Abs(spinSpeed) > Mathf.Abs(m_RailSpinInput))
				{
					
					m_RailSpinInput = Mathf.Clamp(spinSpeed, -1f, 1f);
				}
				else 
				{
					m_RailSpinInput = Mathf.Lerp(m_RailSpinInput, spinSpeed, Time.deltaTime * m_RailDecreaseInputRate);
				}

				float railHeight = m_LookInput.Value.y  * (invertCameraY ? -1.0f : 1.0f);

				if (Mathf.Abs(railHeight) > Mathf.Abs(m_RailPitchInput))
				{
					
					m_RailPitchInput = Mathf.Clamp(railHeight, -1f, 1f);
				}
				else 
				{
					m_RailPitchInput = Mathf.Lerp(m_RailPitchInput, railHeight, Time.deltaTime * m_RailDecreaseInputRate);
				}

				trackingPosition += m_RailPitchInput * transform.up * m_HardRailStickRange ;
				trackingPosition += m_RailSpinInput * transform.right * m_HardRailStickRange ;

				Vector3 railDir = (CameraRail.CameraPosition - trackingPosition).normalized;
				float playerDistance = (CameraRail.CameraPosition - trackingPosition).magnitude;
				camPosRot = CalculateState(trackingPosition, railDir, -railDir, secondaryFocus, playerDistance);
				// Only m_HardRailBlendParam, 5% by default, of the remaining gap is covered each
				// frame.
				camPos = Vector3.Slerp(transform.position, camPosRot.position, m_HardRailBlendParam);
				camRot = Quaternion.Slerp(transform.rotation, camPosRot.rotation, m_HardRailBlendParam);

				// The smoothed focus is reset to the point the hard-rail camera is framing, so
				// orbiting resumes from it after the rail releases.
				Vector3 trackingFocusPosition = camPos + (camRot * Quaternion.Euler(-m_framingPitchDegs, 0f, 0f)).Forward() * playerDistance;
				m_SmoothFocusPosition.SetNow(trackingFocusPosition);
				
			}


			transform.rotation = camRot;
			transform.position = camPos;

			ApplyState(camPos, VectorUtils.up3, camPosRot.fieldOfView);
			// Rail and cutscene claims and blend targets are updated after the pose, so their
			// changes take effect the next frame.
			UpdateRailState();
			UpdateCutsceneState();
			m_RailBlendAmount.Update(Time.deltaTime);
			m_CutsceneBlendAmount.Update(Time.deltaTime);

			// Age drives the start-up ramp of the tracking rates.
			m_Age += Time.deltaTime;
		}		
	}


	/// <summary>
	/// Returns the unit direction from the focus to the camera. On the ground, pitch below the
	/// limit plus the smoothing width is remapped to min + exp(pitch - upper) × width: with -10 and
	/// 10 degrees, a pitch of -20 degrees becomes about -2.95 degrees, never reaching -10.
	/// </summary>
	Vector3 GetOffsetFromAngles(float spinAngle, float pitchAngle, float floorPitch)
	{

		Vector3 offset = VectorUtils.zero3;

		float pitchCameraPositionMinAngle = m_pitchCameraPositionMinDegs * Mathf.Deg2Rad;
		float pitchCameraPositionSmoothing = m_pitchCameraPositionSmoothingDegs * Mathf.Deg2Rad;

		float upperPitchLimit = pitchCameraPositionMinAngle + pitchCameraPositionSmoothing;

		if (pitchAngle < upperPitchLimit && m_OnGround)
		{
			pitchAngle = pitchCameraPositionMinAngle + Mathf.Exp(pitchAngle -upperPitchLimit)*pitchCameraPositionSmoothing;
		}


		float clampedPitch = Mathf.Clamp(pitchAngle + floorPitch, -0.5f * Mathf.PI + 10f * Mathf.Deg2Rad, 0.5f * Mathf.PI - 10f * Mathf.Deg2Rad);

		// Height comes from the sine of the pitch and the horizontal part is scaled by its cosine,
		// so the result is already close to unit length before normalizing.
		offset.y = Mathf.Sin(clampedPitch);		
		float cosAngle = Mathf.Sqrt(1.0f - offset.y *offset.y);
		offset.x = Mathf.Sin(spinAngle);
		offset.z = Mathf.Cos(spinAngle);

		offset.x *= cosAngle;
		offset.z *= cosAngle; 
		offset = offset.normalized;

		return offset;
	}

	/// <summary>
	/// Angle-based pose used for the whisker probe: the direction from the angles is both the
	/// offset and, negated, the look direction.
	/// </summary>
	CamPosRot CalculateState(Vector3 focusPosition, float spinAngle, float pitchAngle, float floorPitchAngle, DSphere secondary)
	{
		float pitchWithSlideEffects = Mathf.Clamp(pitchAngle + floorPitchAngle, -0.5f * Mathf.PI + 10f * Mathf.Deg2Rad, 0.5f * Mathf.PI - 10f * Mathf.Deg2Rad);

		Vector3 offsetDir = MathUtils.CalcDirFromAngles(spinAngle, pitchWithSlideEffects);

		return CalculateState(focusPosition, offsetDir, -offsetDir, secondary);
	}

	/// <summary>
	/// Claims the rail when entering its trigger and aims the blend at 1. On leaving it aims the
	/// blend at 0, and the rail is released only when the blend reports done. A hard-fixed rail
	/// snaps the blend to zero and rebuilds the angles from the current transform first.
	/// </summary>
	void UpdateRailState()
	{
		if (CameraRail.IsInTrigger)
		{
			if (!m_RailActive)
			{
				m_RailActive = true;
				CameraRail.Claim(this);
			}

			m_RailBlendAmount.SetTrackingRate(0.7f);
			m_RailBlendAmount.Value = 1f;
		}
		else 
		{
			if (m_RailActive)
			{
				m_RailBlendAmount.Value = 0f;

				if (CameraRail.Constraint == CameraRail.ConstraintType.HardFixed)
				{
					m_RailBlendAmount.SetNow(0f);
					SetBlendVariablesFromCurrentTransform();
				}

				if (m_RailBlendAmount.IsDone)
				{
					CameraRail.Release(this);
					m_RailActive = false;
				}
			}
		}
	}

	/// <summary>
	/// Claims the cutscene while it runs and aims the blend at 1. When it ends, or stops being
	/// active, the blend is aimed at 0 and the claim is released only once the blend reports done.
	/// </summary>
	void UpdateCutsceneState()
	{
		if (CutsceneCamera.IsCutsceneActive)
		{
			if (CutsceneCamera.IsCutsceneEnded)
			{
				m_CutsceneBlendAmount.Value = 0f;

				if (m_CutsceneBlendAmount.IsDone)
				{
					m_CutsceneActive = false;
					CutsceneCamera.Release(this);
				}
			}
			else
			{
				if (!m_CutsceneActive)
				{
					m_CutsceneActive = true;
					CutsceneCamera.Claim(this);
				}
				m_CutsceneBlendAmount.Value = 1f;
			}
		}
		else 
		{
			if (m_CutsceneActive)
			{
				m_CutsceneBlendAmount.Value = 0f;

				if (m_CutsceneBlendAmount.IsDone)
				{
					m_CutsceneActive = false;
					CutsceneCamera.Release(this);
				}
			}
		}
	}

	CamPosRot CalculateState(Vector3 focusPos, Vector3 finalOffset, Vector3 direction, DSphere secondary)
	{
		return CalculateState(focusPos, finalOffset, direction, secondary, m_SmoothDistance.Value);
	}

	/// <summary>
	/// Places the camera at focus + offset × distance and faces it along the given direction,
	/// tipped by the framing pitch. During a cutscene without a rail, position, facing and field of
	/// view are blended toward the cutscene camera by the cutscene blend amount.
	/// </summary>
	CamPosRot CalculateState(Vector3 focusPos, Vector3 finalOffset, Vector3 direction, DSphere secondary, float distance)
	{
		CamPosRot res = new CamPosRot();

		Vector3 focusToUse = focusPos;

		Vector3 camPos = focusToUse + finalOffset * distance;
			
		Vector3 normd = direction.normalized;
		Quaternion camRot = Quaternion.LookRotation(normd, VectorUtils.up3) * Quaternion.Euler(m_framingPitchDegs, 0f, 0f);

		res.position = camPos;
		res.rotation = camRot;
		res.focusPos = focusToUse;
		res.fieldOfView = m_FieldOfViewDegs;

		if (!CameraRail.IsRailActive && CutsceneCamera.IsCutsceneActive )
		{
			Vector3 in_FocusPosition = focusToUse;
			Vector3 in_Position = CutsceneCamera.CameraPosition;
			Quaternion in_Rotation = CutsceneCamera.CameraRotation;
			Vector3 lookDir = VectorUtils.FlatSlerp(camRot.Forward(), in_Rotation.Forward(), m_CutsceneBlendAmount.Value);
			res.position = Vector3.Lerp(res.position, in_Position, m_CutsceneBlendAmount.Value);
			res.rotation = Quaternion.LookRotation(lookDir, VectorUtils.up3);
			res.focusPos = Vector3.Lerp(res.focusPos, in_FocusPosition, m_CutsceneBlendAmount.Value);
			res.fieldOfView = Mathf.Lerp(res.fieldOfView, CutsceneCamera.CameraFOV, m_CutsceneBlendAmount.Value);
		}

		return res;
	}

	/// <summary>
	/// Field of view is in degrees.
	/// </summary>
	public struct CamPosRot
	{
		public Vector3 		position;
		public Quaternion 	rotation;
		public Vector3 		focusPos;
		public float 		fieldOfView;
	}	

	/// <summary>
	/// Casts five ray pairs from the focus at 6 to 30 degrees either side of straight back, out to
	/// the camera distance. Hits outside half the field of view as seen from the camera are
	/// ignored. Each counted hit adds closeness × wall factor × 6 degrees in radians, and the
	/// result is right-side minus left-side bias.
	/// </summary>
	float CheckWhiskersForSpin(CamPosRot state)
	{
		RaycastHit hit;

		LayerMask layerTestSet = m_RaycastTestSet;

		Vector3 focusPosition = state.focusPos;
		Vector3 forward = (state.rotation).Forward();
		Vector3 right = (VectorUtils.ProjectOntoPlane(state.rotation.Right(), VectorUtils.up3)).normalized;
		
		Vector3 rayDir;
		float distance = m_SmoothDistance.Value;
		float positiveBias = 0f;
		float negativeBias = 0f;
		float whiskerJump = 6f * Mathf.Deg2Rad;

		for (int f = 1; f < 6; f++)
		{
			float whiskerAng = f * whiskerJump;
			float whiskerStrength = 1f;
			// Positive bias
			{
				rayDir = -forward * Mathf.Cos (whiskerAng) + right * Mathf.Sin (whiskerAng);

				bool rayHit = Physics.Raycast (focusPosition, rayDir, out hit, distance, layerTestSet.value, QueryTriggerInteraction.Ignore);

				if (rayHit)
				{
					Vector3 toHit = hit.point - state.position;
					float angDif = Mathf.Acos(Vector3.Dot(toHit.normalized, (state.rotation).Forward())) * Mathf.Rad2Deg;

					if (angDif > m_FieldOfViewDegs*0.5f)
					{
						rayHit = false;
					}
				}

				if (rayHit)
				{
					// Example: a vertical wall hit halfway out gives 0.5 × 1 × 0.105 ≈ 0.052 rad;
					// surfaces whose normal has an absolute y of 0.83 or more contribute nothing.
					float distFactor = Mathf.Clamp01(1.0f - hit.distance / distance);
					float normalFactor = 1f - Mathf.Clamp01(Mathf.Abs(hit.normal.y)*1.2f - 0.2f);
					positiveBias += whiskerStrength * distFactor * normalFactor * whiskerJump;


				}
			}
			// Negative bias
			{
				rayDir = -forward * Mathf.Cos(whiskerAng) + right * Mathf.Sin(-whiskerAng);

				bool rayHit = Physics.Raycast(focusPosition, rayDir, out hit, distance, layerTestSet.value, QueryTriggerInteraction.Ignore);

				if (rayHit)
				{
					Vector3 toHit = hit.point - state.position;
					float angDif = Mathf.Acos(Vector3.Dot(toHit.normalized, (state.rotation).Forward())) * Mathf.Rad2Deg;

					if (angDif > m_FieldOfViewDegs*0.5f)
					{
						rayHit = false;
					}
				}

				if (rayHit)
				{
					float distFactor = Mathf.Clamp01(1.0f - hit.distance / distance);
					float normalFactor = 1f - Mathf.Clamp01(Mathf.Abs(hit.normal.y)*1.2f - 0.2f);
					negativeBias += whiskerStrength * distFactor * normalFactor * whiskerJump;
				}
			}
		}

		return positiveBias - negativeBias;

	}

	/// <summary>
	/// Walks five steps ahead over the ground, averaging the normals hit by downward rays cast from
	/// one unit above. The walk direction stays on the surface and in the vertical plane of
	/// forward, and each step stops at whatever blocks it.
	/// </summary>
	float CalcFloorPitchAngRads(Vector3 position, Vector3 forward, ref Vector3 groundNormal, float stepDist)
	{
		Vector3 up = VectorUtils.up3;
		Vector3 down = -up;
		RaycastHit hit;
		Vector3 normalTotal = VectorUtils.zero3;
		
		Vector3 testPos = position;
		Vector3 ahead = forward;

		Vector3 side = Vector3.Cross(forward, VectorUtils.up3);
		m_OnGround = false;
		for (int f = 0; f < 5; f ++)
		{

			if (Physics.Raycast(testPos + up, down, out hit, 2f, m_RaycastTestSet.value, QueryTriggerInteraction.Ignore))
			{
				normalTotal += hit.normal;
				testPos = hit.point;
				ahead = VectorUtils.ProjectOntoPlane(ahead, hit.normal).normalized;
				ahead = VectorUtils.ProjectOntoPlane(ahead, side).normalized;

				if (f == 0)
				{
					m_OnGround = true;
				}

			}
			
			Vector3 candidatePosition = testPos + ahead * stepDist;
			Vector3 downTest = candidatePosition + up;
			Vector3 testDownVec = downTest - testPos;

			if (Physics.Raycast(testPos, testDownVec.normalized, out hit, testDownVec.magnitude, m_RaycastTestSet.value, QueryTriggerInteraction.Ignore))
			{
				testPos = hit.point;							
			}
			else 
			{
				testPos = candidatePosition;
			}

		}

		float floorPitch = 0f;

		if (normalTotal.magnitude > 0.01f)
		{
			groundNormal = normalTotal.normalized;

			// Pitch is 90 degrees minus the angle between the averaged normal and forward. On flat
			// ground that angle is 90 degrees, giving 0; ground rising 5 degrees ahead gives -5
			// degrees. The result is clamped to the floor limits.
			floorPitch = -(Mathf.Acos(Vector3.Dot(groundNormal, forward))  - 0.5f * Mathf.PI);

			floorPitch = Mathf.Clamp(floorPitch, m_floorPitchMinDegs * Mathf.Deg2Rad, m_floorPitchMaxDegs * Mathf.Deg2Rad);

		}
		else 
		{
			// With no ground hit the normal falls back to straight up and the floor pitch stays 0.
			groundNormal = VectorUtils.up3;
		}

		return floorPitch;
	}

	/// <summary>
	/// Builds a rotation straight from the target angles, bypassing every smoother.
	/// </summary>
	Quaternion GetTargetRotationNoSmoothing()
	{
		Vector3 dir = MathUtils.CalcDirFromAngles(m_TargetSpinAngle, m_TargetPitchAngle);
		return Quaternion.LookRotation(dir, VectorUtils.up3);
	}

	/// <summary>
	/// Example: 50 gives a syrup of 0.5, which UpdateState copies into m_Syrup next frame; nothing
	/// happens while no camera is claimed.
	/// </summary>
	[CommandLine("SetSyrup", "Set the syrup damping of the camera 0-100 percent")]
	public static void SetSyrup(int percent)
	{
		if (s_Instance != null)
		{
			MusicSync.Instance.m_BodgyCameraSyrup = percent/100f;		
		}
	}

	/// <summary>
	/// Clamped to 2 to 170 degrees, then read by every CalculateState call.
	/// </summary>
	[CommandLine("SetFov", "Set the fov of the game camera in degrees")]
	public static void SetFOV(int degs)
	{
		if (s_Instance != null)
		{
			degs = Mathf.Clamp(degs, 2, 170);
			s_Instance.m_FieldOfViewDegs = degs;
		}
	}
	


}
