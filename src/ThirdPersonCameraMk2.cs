/*
 * A third-person camera. Each frame it smooths a focus point held at or above a water height, and
 * drags an anchor behind that focus through a deadzone to get a flat look direction. Whisker
 * raycasts can bend that direction away from nearby walls. Distance comes from a bubble-count
 * curve and an optional secondary focus. A floor pitch comes from probing the ground ahead. Look
 * input is combined with auto-tracking of pitch and spin after idle periods. CalculateState turns
 * the angles into a pose, blended toward an active rail or cutscene camera, and collision
 * correction is applied. Rail and cutscene claims are updated after the pose is applied, and all
 * angles are in radians.
 */
using UnityEngine;

using Discord;

public class ThirdPersonCameraMk2 : CameraMonoBehaviour
{
    /// <summary>
    /// The candidate pose built by CalculateState. focusPos is the framed focus, used as the ray
    /// origin by CheckWhiskersForSpin.
    /// </summary>
    public struct CamPosRot
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 focusPos;
        public float fieldOfView;
    }
    // ----------------------------------------------

    private bool m_valid;

    private InputAxis2D m_LookInput;

    private InputMap m_InputSet;

    /// <summary>
    /// True while this camera holds a claim on the camera rail or the cutscene camera. Each is set
    /// when the claim is made and cleared only after its blend has faded out and the claim is
    /// released.
    /// </summary>
    private bool m_RailActive;
    private bool m_CutsceneActive;

    [HorizontalLine("---Basic Params", 3f)]
    public LayerMask m_RaycastTestSet;

    // ----------------------------------------------

    private float m_timeSincePitchInput = float.MaxValue;
    private float m_timeSinceSpinInput = float.MaxValue;
    /// <summary>
    /// Orbit angles in radians, carried across frames. UpdateState adds input and tracking to them
    /// and writes them back near its end.
    /// </summary>
    private float m_TargetPitchAngle;
    private float m_TargetSpinAngle;
    public float m_framingPitchDegs;
    /// <summary>
    /// Seconds since the focus last moved faster than 0.2 along the ground plane.
    /// </summary>
    private float m_timeSinceMoved;

    // ----------------------------------------------

    private SmoothPosition m_SmoothFocusPosition = new SmoothPosition(3f);
    private SmoothDirection m_SmoothFocusOffset = new SmoothDirection(3f);
    private SmoothOmniDirection m_SmoothGroundNormal = new SmoothOmniDirection(3f);
    private SmoothDirection m_SmoothLookDirection = new SmoothDirection(3f);
    private SmoothFloat m_SmoothFloorPitch = new SmoothFloat(0.5f);
    private SmoothFloat m_SmoothDistance = new SmoothFloat(0.5f);
    private SmoothFloat m_SmoothDeadzone = new SmoothFloat(1f);
    private SmoothFloat m_SecondaryBlend = new SmoothFloat(1.5f);
    private SmoothPosition m_SmoothSecondaryPosition = new SmoothPosition(1f);

    /// <summary>
    /// Anchor that trails the focus at the deadzone distance. The flat direction from it to the
    /// focus is the look direction that spin auto-tracking follows.
    /// </summary>
    private Vector3 m_DirectionDragPos = VectorUtils.zero3;
    private Vector3 m_LookDirection = VectorUtils.zero3;


    /// <summary>
    /// Blend weights from 0 to 1 toward the rail and cutscene poses. UpdateRailState and
    /// UpdateCutsceneState set their targets.
    /// </summary>
    private SmoothFloat m_RailBlendAmount = new SmoothFloat(0.7f);
    private SmoothFloat m_CutsceneBlendAmount = new SmoothFloat(0.7f);

    // ----------------------------------------------

    public float m_XInputScale = 3f;
    public float m_YInputScale = 2f;

    public float m_FieldOfViewDegs = 60f;

    public float m_CameraMoveRate = 4f;
    public float m_ThreatTriggerDistance = 10f;
    public float m_FocusTrackingRate = 1f;
    public float m_LookDirectionRate = 3f;
    public float m_PitchAutoTrackWaitTime = 3f;
    public float m_SpinAutoTrackWaitTime = 3f;
    public float m_DistanceTrackingRate = 0.5f;
    public float m_FloorTrackingRate = 9f;
    public float m_SpinSpeedLimitDegsPerSec = 45f;
    public float m_PitchCorrectSpeedDegsPerSec = 5f;
    /// <summary>
    /// Distance added to the focus radius, by bubble count. For example, 0 bubbles give 1 and 2
    /// bubbles give 2, with values interpolated by the curve up to 5 at 1000.
    /// </summary>
    public AnimationCurve m_DistanceByBubbleCount = new AnimationCurve(new Keyframe[] {
        new Keyframe(0f, 1f), new Keyframe(1f, 1.5f), new Keyframe(2f, 2f), new Keyframe(40f, 4f), new Keyframe(1000f, 5f)});
    public AnimationCurve m_DeadzoneRadiusWithBubbleCount = new AnimationCurve(new Keyframe[] {
        new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f), new Keyframe(40f, 2f), new Keyframe(1000f, 3f)});

    [Range(0f, 1f)]
    public float m_Syrup = 1f;

    [HorizontalLine("---Motion Limits", 3f)]
    public float m_pitchSettleAngleDegs = 10f;
    public float m_pitchMaxDegs = 55f;
    public float m_pitchMinDegs = -75f;
    public float m_floorPitchMinDegs = -10f;
    public float m_floorPitchMaxDegs = 10f;

    /// <summary>
    /// Focus heights are clamped to at least this value before any smoothing or positioning.
    /// </summary>
    public float m_WaterHeight = -1f;

    // ----------------------------------------------------------------------
    // PRIVATE
    // ----------------------------------------------------------------------

    protected void OnClaimed(PlayerSession player)
    {
        m_LookInput = m_InputSet.GetInput<InputAxis2D>("Look");
    }

    protected void OnReleased()
    {
        m_LookInput = null;
    }

    private void ValidateReferences()
    {
        if (!m_valid)
        {
            bool valid = true;

            valid &= this.ConnectReference(ref m_InputSet);

            if (valid)
            {
                m_InputSet.AddPlayerCallbacks(new PlayerDelegate(OnClaimed), new VoidDelegate(OnReleased));
            }

            m_valid = valid;
        }
    }

    private void Start()
    {
        ValidateReferences();
    }

    /// <summary>
    /// Resets the timers to zero, so auto-tracking waits its full wait times again. Spin comes from
    /// the current camera offset, while pitch is reset to the settle angle. Distance starts at 1
    /// and eases toward its target, and the secondary blend starts at zero.
    /// </summary>
    public override void OnCameraActivation()
    {
        m_timeSinceSpinInput = 0f;
        m_timeSincePitchInput = 0f;
        m_timeSinceMoved = 0f;

        FocusFollow.UpdateFocusData();

        Vector3 focusPosition = FocusFollow.PrimaryPosition;
        focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
        
        m_SmoothFocusPosition.SetNow(focusPosition);

        Vector3 offset = transform.position - focusPosition;
        // Only the spin result is kept, because the next line overwrites the pitch.
        MathUtils.CalcAnglesFromDir(offset, ref m_TargetSpinAngle, ref m_TargetPitchAngle);

        m_TargetPitchAngle = m_pitchSettleAngleDegs * Mathf.Deg2Rad;
        m_SmoothDistance.SetNow(1f);
        m_SmoothFocusOffset.SetNow(offset);

        m_LookDirection = transform.forward.ProjectOntoPlane(VectorUtils.up3).normalized;
        m_SmoothLookDirection.SetNow(m_LookDirection);
        m_DirectionDragPos = focusPosition;

        m_SecondaryBlend.SetNow(0f);
    }

    /// <summary>
    /// Re-anchors the drag point at the current unsmoothed, water-clamped focus and sets the look
    /// direction to the camera's flat forward. UpdateState calls this every frame while spin input
    /// is recent, so tracking later resumes from where the player aimed.
    /// </summary>
    private void ResetLookDirection()
    {
        Vector3 focusPosition = m_InputSet.Player.FocusFollow.Position;
        focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);

        m_LookDirection = transform.forward.ProjectOntoPlane(VectorUtils.up3).normalized;
        m_SmoothLookDirection.SetNow(m_LookDirection);
        m_DirectionDragPos = focusPosition;
    }

    /// <summary>
    /// The camera sits behind the look direction, so the spin is taken from the negated direction.
    /// </summary>
    private float GetSpinAngleFromLookDirection(Vector3 lookDir)
    {
        float spinAngle = 0f, pitchAngle = 0f;
        Vector3 offDir = -lookDir;
        MathUtils.CalcAnglesFromDir(offDir, ref spinAngle, ref pitchAngle);

        return spinAngle;
    }

    public override void UpdateState()
    {
        ValidateReferences();

        if (PauseManager.IsGamePaused)
        {
            return;
        }

        if (m_valid && m_InputSet.IsClaimed)
        {
            m_InputSet.Player.FocusFollow.UpdateFocusData();

            bool invertY = m_InputSet.Player.Prefs.GetBool("invertCameraY");
            DSphere secondary;
            CamPosRot nextLook;
            int bubbleCount = m_InputSet.Player.Data.GetInt("CurrentBubbleCount");

            // Looks for a secondary focus within ThreatTriggerDistance of the player's focus. If
            // one is found, both the distance and the framing widen to include it.
            bool hasSecondary = CameraFocusFollowModule.GetGlobalSecondaryFocus(m_InputSet.Player.FocusFollow.Position, m_ThreatTriggerDistance, out secondary);

            float targetDeadzone = m_DeadzoneRadiusWithBubbleCount.Evaluate(bubbleCount);
            float distanceTarget = m_DistanceByBubbleCount.Evaluate(bubbleCount);

            m_SmoothFocusOffset.SetTrackingRate(m_CameraMoveRate * m_Syrup);
            m_SmoothFocusPosition.SetTrackingRate(m_FocusTrackingRate * m_Syrup);
            m_SmoothLookDirection.SetTrackingRate(m_LookDirectionRate * m_Syrup);
            m_SmoothFloorPitch.SetTrackingRate(m_FloorTrackingRate * m_Syrup);
            m_SmoothDistance.SetTrackingRate(m_DistanceTrackingRate * m_Syrup);

            targetDeadzone = m_SmoothDeadzone.SetAndUpdate(Time.deltaTime, targetDeadzone);

            Vector3 unfilteredFocus = m_InputSet.Player.FocusFollow.Position;
            unfilteredFocus.y = Mathf.Max(unfilteredFocus.y, m_WaterHeight);

            Vector3 focusPosition = m_SmoothFocusPosition.SetAndUpdate(Time.deltaTime, unfilteredFocus);

            // Deadzone drag. Example: with a deadzone of 0.5 and the focus 0.8 from the anchor,
            // the anchor moves 0.3 toward the focus and ends up 0.5 behind it. The look direction
            // becomes the flat drag direction. While the focus stays within the deadzone, nothing
            // changes.
            Vector3 dragDir = focusPosition - m_DirectionDragPos;

            if (dragDir.magnitude > targetDeadzone)
            {
                Vector3 change = dragDir.normalized * (dragDir.magnitude - targetDeadzone);

                m_DirectionDragPos += change;
                m_DirectionDragPos.y = focusPosition.y;

                m_LookDirection = dragDir.normalized.ProjectOntoPlane(VectorUtils.up3);
                

                float currentSpinAngle = GetSpinAngleFromLookDirection(m_LookDirection);

                // Builds a trial pose along the new look direction so the whiskers can test it. A
                // nonzero bias turns the look direction by that many radians at zero pitch,
                // negated because CalcDirFromAngles gives the camera-side direction.
                nextLook = CalculateState(focusPosition, currentSpinAngle, m_TargetPitchAngle, m_SmoothFloorPitch, secondary);


                float turnRight = CheckWhiskersForSpin(nextLook);
                if (Mathf.Abs(turnRight) > 0f)
                {
                    Vector3 turnRightDir = MathUtils.CalcDirFromAngles(turnRight + currentSpinAngle, 0f);
                    m_LookDirection = -turnRightDir;
                }

                m_SmoothLookDirection.Value = m_LookDirection;                
            }

            // Example: focus radius 1 plus a curve value of 2 gives 3. A secondary focus 4 away
            // with radius 1 raises this to 5, so its sphere fits.
            float distanceWithBubbles = m_InputSet.Player.FocusFollow.Radius + distanceTarget;

            if (hasSecondary)
            {
                Vector3 doff = secondary.position - focusPosition;
                distanceWithBubbles = Mathf.Max(distanceWithBubbles, doff.magnitude + secondary.radius);
                // A target of 0.5 frames the point halfway between the focus and the smoothed
                // secondary position.
                m_SecondaryBlend.SetAndUpdate(Time.deltaTime, 0.5f);
            }
            else
            {
                // With no secondary focus, it is set to the focus itself, so the smoothed
                // secondary position drifts back onto the focus.
                secondary.position = focusPosition;
                secondary.radius = m_InputSet.Player.FocusFollow.Radius;
                m_SecondaryBlend.SetAndUpdate(Time.deltaTime, 0f);
            }

            m_SmoothSecondaryPosition.SetAndUpdate(Time.deltaTime, secondary.position);
            m_SmoothDistance.SetAndUpdate(Time.deltaTime, distanceWithBubbles);
            m_SmoothLookDirection.Update(Time.deltaTime);

            float pitchMaxAngle = Mathf.Deg2Rad * Mathf.Max(m_pitchMaxDegs, m_pitchMinDegs);
            float pitchMinAngle = Mathf.Deg2Rad * Mathf.Min(m_pitchMaxDegs, m_pitchMinDegs);
            Vector3 groundNormal = (Vector3)m_SmoothGroundNormal;
            // The probe runs along the camera's current flat forward. It replaces the ground
            // normal passed in, and the smoothed normal then follows the new value.
            m_SmoothFloorPitch.Value = CalcFloorPitchAngRads(focusPosition, transform.forward.ProjectOntoPlane(VectorUtils.up3).normalized, ref groundNormal);
            m_SmoothFloorPitch.Update(Time.deltaTime);
            m_SmoothGroundNormal.Value = groundNormal;
            m_SmoothGroundNormal.Update(Time.deltaTime);

            groundNormal = (Vector3)m_SmoothGroundNormal;
            float floorPitch = m_SmoothFloorPitch;
            Vector3 playerVelocity = m_InputSet.Player.FocusFollow.RawVelocity;
            // Only movement along the smoothed ground plane counts as walking, so falling or
            // jumping straight up does not reset m_timeSinceMoved.
            Vector3 walkVelocity = playerVelocity.ProjectOntoPlane(groundNormal);
            float walkMovement = walkVelocity.magnitude;

            if (walkMovement > 0.2f)
            {
                m_timeSinceMoved = 0f;
            }
            else
            {
                m_timeSinceMoved += Time.deltaTime;
            }

            float deltaSpin = m_LookInput.Value.x * Time.deltaTime * m_XInputScale;
            // The Y axis is negated, and the player's invert preference flips it back.
            float deltaPitch = -m_LookInput.Value.y * Time.deltaTime * m_YInputScale * (invertY ? -1f : 1f);

            if (Mathf.Abs(deltaSpin) > 0.00001f)
            {
                m_timeSinceSpinInput = 0f;
            }
            else
            {
                m_timeSinceSpinInput += Time.deltaTime;
            }

            if (Mathf.Abs(deltaPitch) > 0.00001f)
            {
                m_timeSincePitchInput = 0f;
            }
            else
            {
                m_timeSincePitchInput += Time.deltaTime;
            }


            float targetSpinAngle = m_TargetSpinAngle + deltaSpin;
            float targetPitchAngle = Mathf.Clamp(m_TargetPitchAngle + deltaPitch, pitchMinAngle, pitchMaxAngle);


            // Once there has been no pitch input for the wait time and the focus moved within the
            // last 0.2 seconds, pitch steps toward the settle angle. At 5°/s and 60 fps, each step
            // is at most about 0.083°.
            if (m_timeSincePitchInput >= m_PitchAutoTrackWaitTime && m_timeSinceMoved < 0.2f)
            {
                float pitchSettleTarget = m_pitchSettleAngleDegs * Mathf.Deg2Rad;
                float pitchTrackDiff = pitchSettleTarget - targetPitchAngle;
                float pitchDiffLimit = m_PitchCorrectSpeedDegsPerSec * Mathf.Deg2Rad * Time.deltaTime;
                pitchTrackDiff = Mathf.Clamp(pitchTrackDiff, -pitchDiffLimit, pitchDiffLimit);
                targetPitchAngle += pitchTrackDiff;
            }

            // After spin has been idle for the wait time, and while the focus is moving, spin
            // turns toward the smoothed look direction. CalcMinAngleDif takes the shorter way
            // round. At 45°/s and 60 fps, each step is at most 0.75°. While spin input is recent,
            // the look direction is re-anchored every frame instead.
            if (m_timeSinceSpinInput >= m_SpinAutoTrackWaitTime)
            {
                if (m_timeSinceMoved < 0.2f)
                {
                    nextLook = CalculateState(focusPosition, targetSpinAngle, targetPitchAngle, m_SmoothFloorPitch, secondary);

                    float runaway = Mathf.Clamp01((walkMovement - 1f)/(3f));
                    runaway = runaway * runaway;
                    float trackedSpinAngle = GetSpinAngleFromLookDirection(m_SmoothLookDirection.Value);
                    float trackSpinDiff = MathUtils.CalcMinAngleDif(targetSpinAngle, trackedSpinAngle);

                    float trackSpinDiffLimit = m_SpinSpeedLimitDegsPerSec * Time.deltaTime * Mathf.Deg2Rad;

                    trackSpinDiff = Mathf.Clamp(trackSpinDiff, -trackSpinDiffLimit, trackSpinDiffLimit);
                    targetSpinAngle += trackSpinDiff;
                }
            }
            else
            {
                ResetLookDirection();
            }

            // Adds the floor pitch and clamps the result to ±80°. This matches the float overload
            // of CalculateState.
            float finalPitchAngle = Mathf.Clamp(targetPitchAngle + floorPitch, Mathf.Deg2Rad * -80f, Mathf.Deg2Rad * 80f);
            Vector3 rawOffsetDir = MathUtils.CalcDirFromAngles(targetSpinAngle, finalPitchAngle);

            // The rendered offset is this smoothed direction. The target angles only decide which
            // direction it tracks.
            m_SmoothFocusOffset.Value = rawOffsetDir;
            m_SmoothFocusOffset.Update(Time.deltaTime);

            // While a rail or cutscene blend is above 0.05, the stored angles are replaced by
            // those of the rail or cutscene view. When the blend fades, the orbit therefore
            // resumes from that view without snapping.
            if (CameraRail.IsRailActive && m_RailBlendAmount.Value > 0.05f)
            {
                // The rail solution pre-computes a rotation candidate, so we can reset the offset to enforce consistency.
                Vector3 directionToCamera = (CameraRail.CameraPosition - focusPosition).normalized;
                MathUtils.CalcAnglesFromDir(directionToCamera, ref targetSpinAngle, ref targetPitchAngle);
            }
            else if (CutsceneCamera.IsCutsceneActive && m_CutsceneBlendAmount.Value > 0.05f)
            {
                // The cutscene solution pre-computes a rotation candidate, so we can reset the offset to enforce consistency.
                Vector3 focusDirection = -CutsceneCamera.CameraRotation.Forward();
                MathUtils.CalcAnglesFromDir(focusDirection, ref targetSpinAngle, ref targetPitchAngle);
            }

            // Save the target angles for the next soft-spin calculation
            m_TargetPitchAngle = targetPitchAngle;
            m_TargetSpinAngle = targetSpinAngle;


            // Builds the render pose from the smoothed offset, with any rail or cutscene blend
            // applied.
            CamPosRot renderCam = CalculateState(focusPosition, m_SmoothFocusOffset, secondary);


            Vector3 position = renderCam.position;
            Quaternion lookRotation = renderCam.rotation;



            CorrectForCollisions(focusPosition + VectorUtils.up3 * 0.5f,
                ref position, ref lookRotation, m_RaycastTestSet, 0.5f);

            // With the rail active, the collision-corrected pose is discarded in favour of the
            // rail-blended one.
            if (CameraRail.IsRailActive && m_RailBlendAmount.Value > 0.05f)
            {
                // The rail solution pre-computes a rotation candidate, so we can reset the offset to enforce consistency.
                position = renderCam.position;
                lookRotation = renderCam.rotation;
            }


            transform.rotation = lookRotation;
            transform.position = position;

            ApplyState(position, VectorUtils.up3, renderCam.fieldOfView);

            // Claims update after the pose is applied and the blends advance afterwards, so
            // changes to the blend targets show from the next frame.
            UpdateRailState();
            UpdateCutsceneState();
            m_RailBlendAmount.Update(Time.deltaTime);
            m_CutsceneBlendAmount.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Adds floor pitch to the pitch, clamps to ±80° and forwards to the vector overload.
    /// </summary>
    CamPosRot CalculateState(Vector3 focusPosition, float spinAngle, float pitchAngle, float floorPitchAngle, DSphere secondary)
    {
        float finalPitchAngle = Mathf.Clamp(pitchAngle + floorPitchAngle, Mathf.Deg2Rad * -80f, Mathf.Deg2Rad * 80f);
        Vector3 rawOffsetDir = MathUtils.CalcDirFromAngles(spinAngle, finalPitchAngle);

        return CalculateState(focusPosition, rawOffsetDir, secondary);
    }

    /// <summary>
    /// Claims the rail once on entering its trigger and holds the blend target at 1. After leaving
    /// the trigger, the target drops to 0, and the rail is released only once the blend reports
    /// done, so its influence fades out first.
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

            m_RailBlendAmount.Value = 1f;
        }
        else
        {
            if (m_RailActive)
            {
                m_RailBlendAmount.Value = 0f;

                if (m_RailBlendAmount.IsDone)
                {
                    CameraRail.Release(this);
                    m_RailActive = false;
                }
            }
        }
    }

    /// <summary>
    /// A cutscene counts as finished either when it reports ended or when it is no longer active.
    /// In both cases the blend fades to 0 before the claim is released, and a new claim is made
    /// only while the cutscene is running and not ended.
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

    /// <summary>
    /// The framed focus is lerped from the focus toward the smoothed secondary position by the
    /// secondary blend, which targets at most 0.5. The camera sits along finalOffset at the
    /// smoothed distance and is tilted by m_framingPitchDegs about its local x axis. The rail takes
    /// precedence over a cutscene. Either one lerps position and focus by its blend and flat-slerps
    /// the look direction, and the cutscene also blends the field of view.
    /// </summary>
    CamPosRot CalculateState(Vector3 focusPos, Vector3 finalOffset, DSphere secondary)
    {
        CamPosRot cam = new CamPosRot();
        
        float distance = m_SmoothDistance.Value;

        Vector3 frameFocusPos = Vector3.Lerp(focusPos, m_SmoothSecondaryPosition.Value, m_SecondaryBlend);
        Vector3 targetPosition = frameFocusPos + (finalOffset * distance);
        Vector3 lookVec = (frameFocusPos - targetPosition).normalized;
        Quaternion lookRotation = Quaternion.LookRotation(lookVec, VectorUtils.up3) * Quaternion.Euler(m_framingPitchDegs, 0f, 0f);

        cam.position = targetPosition;
        cam.rotation = lookRotation;
        cam.focusPos = frameFocusPos;
        cam.fieldOfView = m_FieldOfViewDegs;

        if (CameraRail.IsRailActive)
        {
            Vector3 railFocusPos = frameFocusPos;
            Vector3 railStatePos = CameraRail.CameraPosition;
            Vector3 railLookVec = (railFocusPos - railStatePos).normalized;
            Quaternion railLookRotation = Quaternion.LookRotation(railLookVec, VectorUtils.up3) * Quaternion.Euler(CameraRail.FramingPitch, 0f, 0f);

            Vector3 lookDir = VectorUtils.FlatSlerp(lookRotation.Forward(), railLookRotation.Forward(), m_RailBlendAmount.Value);

            cam.position = Vector3.Lerp(cam.position, railStatePos, m_RailBlendAmount.Value);
            cam.rotation = Quaternion.LookRotation(lookDir, VectorUtils.up3);
            cam.focusPos = Vector3.Lerp(cam.focusPos, railFocusPos, m_RailBlendAmount.Value);
        }
        else if (CutsceneCamera.IsCutsceneActive)
        {
            Vector3 cutFocusPos = frameFocusPos;
            Vector3 cutStatePos = CutsceneCamera.CameraPosition;
            Quaternion cutLookRot = CutsceneCamera.CameraRotation;

            Vector3 lookDir = VectorUtils.FlatSlerp(lookRotation.Forward(), cutLookRot.Forward(), m_CutsceneBlendAmount.Value);

            cam.position = Vector3.Lerp(cam.position, cutStatePos, m_CutsceneBlendAmount.Value);
            cam.rotation = Quaternion.LookRotation(lookDir, VectorUtils.up3);
            cam.focusPos = Vector3.Lerp(cam.focusPos, cutFocusPos, m_CutsceneBlendAmount.Value);
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, CutsceneCamera.CameraFOV, m_CutsceneBlendAmount.Value);
        }
        return cam;
    }

    /// <summary>
    /// Casts five pairs of rays from the framed focus backward, at 6° to 30° either side of the
    /// view, each as long as the smoothed distance. The first ray of a pair bends toward the right
    /// vector and adds to the bias, and the second bends the other way and subtracts. Each side can
    /// add at most 5 × 6° = 30°.
    /// </summary>
    float CheckWhiskersForSpin(CamPosRot state)
    {
        RaycastHit hit;
        LayerMask mask = m_RaycastTestSet;
        Vector3 rayStart = state.focusPos;
        Vector3 fwd = state.rotation.Forward();
        Vector3 right = state.rotation.Right().ProjectOntoPlane(VectorUtils.up3).normalized;
        Vector3 look;

        float distance = m_SmoothDistance.Value;

        float leftRightBias = 0f;
        float rayLength = distance;
        float angleDiff = 6f * Mathf.Deg2Rad;

        for (int i = 1; i < 6; ++i)
        {
            float angle = i * angleDiff;
            float biasFactor = 1f;

            look = -fwd * Mathf.Cos(angle) + right * Mathf.Sin(angle);

            bool Left = Physics.Raycast(rayStart, look, out hit, rayLength, (int)mask, QueryTriggerInteraction.Ignore);

            if (Left)
            {
                Vector3 diff = hit.point - state.position;
                // A hit more than half the field of view away from the camera's forward, as seen
                // from the candidate camera position, is ignored.
                float lookAngle = Mathf.Acos(Vector3.Dot(diff.normalized, state.rotation.Forward())) * Mathf.Rad2Deg;

                if (lookAngle > m_FieldOfViewDegs * 0.5f)
                {
                    Left = false;
                }
            }

            if (Left)
            {
                float proximity = Mathf.Clamp01(1f - (hit.distance / rayLength));
                // Weights walls over floors and ceilings. The factor is 1 for |normal.y| up to 1/6
                // and 0 from about 0.833 upward. For example, a normal.y of 0.5 gives 1 - (0.6 -
                // 0.2) = 0.6.
                float upDown = 1f - Mathf.Clamp01(Mathf.Abs(hit.normal.y) * 1.2f - 0.2f);
                leftRightBias += biasFactor * proximity * upDown * angleDiff;
            }

            look = -fwd * Mathf.Cos(angle) + right * Mathf.Sin(-angle);

            bool Right = Physics.Raycast(rayStart, look, out hit, rayLength, (int)mask, QueryTriggerInteraction.Ignore);

            if (Right)
            {
                Vector3 diff = hit.point - state.position;
                float lookAngle = Mathf.Acos(Vector3.Dot(diff.normalized, state.rotation.Forward())) * Mathf.Rad2Deg;

                if (lookAngle > m_FieldOfViewDegs * 0.5f)
                {
                    Right = false;
                }
            }

            if (Right)
            {
                float proximity = Mathf.Clamp01(1f - (hit.distance / rayLength));
                float upDown = 1f - Mathf.Clamp01(Mathf.Abs(hit.normal.y) * 1.2f - 0.2f);
                leftRightBias -= biasFactor * proximity * upDown * angleDiff;
            }
        }

        return leftRightBias;
    }

    /// <summary>
    /// Walks ten steps of about one unit ahead from the focus. Each step casts down from 1 unit
    /// above over 2 units, adding up the normals it finds and bending the step direction along the
    /// surface. The normalized sum is returned as the ground normal. If nothing is hit, the sum is
    /// zero, both the normal and the dot product come out zero, and the pitch is 0.
    /// </summary>
    float CalcFloorPitchAngRads(Vector3 position, Vector3 forward, ref Vector3 groundNormal)
    {
        Vector3 up = VectorUtils.up3;
        Vector3 down = -up;
        RaycastHit hit;
        Vector3 normalTotal = VectorUtils.zero3;

        Vector3 testPos = position;
        Vector3 ahead = forward;
        Vector3 right = Vector3.Cross(forward, VectorUtils.up3);


        for (int i = 0; i < 10; ++i)
        {
            bool forwardNormalFound = Physics.Raycast(testPos + up, down, out hit, 2f, m_RaycastTestSet.value, QueryTriggerInteraction.Ignore);
            if (forwardNormalFound)
            {
                normalTotal += hit.normal;
                testPos = hit.point;
                // Projects onto the surface plane and then onto the plane perpendicular to right,
                // which keeps the step in the vertical plane of the original forward.
                ahead = VectorUtils.ProjectOntoPlane(ahead, hit.normal).normalized;
                ahead = VectorUtils.ProjectOntoPlane(ahead, right).normalized;

            }

            Vector3 candidatePosition = testPos + ahead;
            Vector3 downTest = candidatePosition + up;

            Vector3 testDownVec = downTest - testPos;

            // Casts from the current point toward a spot 1 unit above the next candidate. If
            // something blocks the way, the walk stops at the hit for this step.
            if (Physics.Raycast(testPos, testDownVec.normalized, out hit, testDownVec.magnitude, m_RaycastTestSet.value, QueryTriggerInteraction.Ignore))
            {
                testPos = hit.point;
            }
            else
            {
                testPos = candidatePosition;
            }
        }

        groundNormal = normalTotal.normalized;

        // This is 90° minus the angle between the normal and forward. Flat ground gives 0. A dot
        // of -0.17 gives acos ≈ 99.8°, so the result is about -9.8°, which is then clamped to the
        // floor pitch limits.
        float newPitchAngle = -(Mathf.Acos(Vector3.Dot(groundNormal, forward)) - Mathf.PI / 2f);

        newPitchAngle = Mathf.Clamp(newPitchAngle, m_floorPitchMinDegs * Mathf.Deg2Rad, m_floorPitchMaxDegs * Mathf.Deg2Rad);

        return newPitchAngle;
    }

    /// <summary>
    /// Builds a rotation directly from the stored target angles, with no smoothing, distance, or
    /// rail or cutscene blending.
    /// </summary>
    private Quaternion GetTargetRotationNoSmoothing()
    {
        Vector3 lookDirection = MathUtils.CalcDirFromAngles(m_TargetSpinAngle, m_TargetPitchAngle);
        return Quaternion.LookRotation(lookDirection, VectorUtils.up3);
    }
}
