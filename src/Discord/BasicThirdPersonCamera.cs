/*
 * Orbits a camera around the player's focus from the claimed InputMap. Each unpaused frame, it
 * smooths the focus position, which is held above m_WaterHeight, and drags a heading anchor behind
 * it once the focus leaves a dead zone. Whisker raycasts steer that heading away from nearby
 * geometry, and the camera blends toward any close global secondary focus while widening its
 * distance to fit it. Spin and pitch angles follow "Look" input and, once input has been idle long
 * enough, auto-track back behind the heading and toward a settle pitch; the floor slope adds a
 * clamped pitch. CalculateState turns the angles and the smoothed distance into a pose, which is
 * corrected for collisions and passed to ApplyState.
 */
using System;
using UnityEngine;

namespace Discord
{
    public class BasicThirdPersonCamera : CameraMonoBehaviour
    {
        private bool m_valid = false;

        InputAxis2D m_LookInput;
        InputMap m_InputSet;

        /// <summary>
        /// Target orbit angles in radians, as the Deg2Rad conversions mixed into them show; pitch
        /// excludes the floor-slope pitch added each frame.
        /// </summary>
        float m_TargetPitchAngle;
        float m_TargetSpinAngle;

        /// <summary>
        /// Idle timers that gate auto-tracking; Start resets them to zero, so auto-tracking first
        /// waits out the full wait times.
        /// </summary>
        float m_timeSincePitchInput = float.MaxValue;
        float m_timeSinceSpinInput = float.MaxValue;
        float m_timeSinceMoved = 0.0f;

        SmoothPosition m_SmoothFocusPosition = new SmoothPosition(3);
        SmoothDirection m_SmoothFocusOffset = new SmoothDirection(3);
        SmoothOmniDirection m_SmoothGroundNormal = new SmoothOmniDirection(3);
        SmoothDirection m_SmoothLookDirection = new SmoothDirection(3);
        SmoothFloat m_SmoothFloorPitch = new SmoothFloat(0.5f, 0);
        SmoothFloat m_SmoothDistance = new SmoothFloat(0.5f, 0);

        SmoothFloat m_SmoothDeadzone = new SmoothFloat(1.0f, 0);

        /// <summary>
        /// Its targets are only 0.5 or 0, so the framed point moves at most halfway toward a
        /// secondary focus.
        /// </summary>
        SmoothFloat m_SecondaryBlend = new SmoothFloat(1.5f, 0);
        SmoothPosition m_SmoothSecondaryPosition = new SmoothPosition(1);

        /// <summary>
        /// Anchor that trails the tracked focus by at most the dead zone; its movement sets the
        /// horizontal look heading.
        /// </summary>
        Vector3 m_DirectionDragPos = VectorUtils.zero3;

        Vector3 m_LookDirection = VectorUtils.zero3;

        SmoothFloat m_RailBlendAmount = new SmoothFloat(0.7f, 0);

        [HorizontalLine("---Basic Params", 3)]

        public LayerMask m_RaycastTestSet;

        public float m_XInputScale = 3;
        public float m_YInputScale = 2;
        public float m_FieldOfViewDegs = 60;
        public float m_CameraMoveRate = 14;
        public float m_SecondaryTriggerDistance = 10;
        public float m_Distance = 6.0f;
        public float m_Deadzone = 2.0f;
        public float m_FocusTrackingRate = 6.0f;
        public float m_LookDirectionRate = 3.0f;
        public float m_PitchAutoTrackWaitTime = 6.0f;
        public float m_SpinAutoTrackWaitTime = 3.0f;
        public float m_DistanceTrackingRate = 3.0f;
        public float m_FloorTrackingRate = 9.0f;
        public float m_SpinSpeedLimitDegsPerSec = 110;
        public float m_PitchCorrectSpeedDegsPerSec = 30;

        /// <summary>
        /// Multiplies every tracking rate set in UpdateState, so lower values make the camera lag
        /// more.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float m_Syrup = 1.0f;

        [HorizontalLine("---Motion Limits", 3)]

        public float m_pitchSettleAngleDegs = 30;
        /// <summary>
        /// Applied as an extra rotation about the camera's local x axis after it faces the focus,
        /// which tilts the view without moving the camera.
        /// </summary>
        public float m_framingPitchDegs = -8;
        public float m_pitchMaxDegs = 55;
        public float m_pitchMinDegs = -75;

        public float m_floorPitchMinDegs = -10;
        public float m_floorPitchMaxDegs = 10;

        /// <summary>
        /// Focus heights below this value are raised to it before tracking.
        /// </summary>
        public float m_WaterHeight = -1;

        void ValidateReferences()
        {
            if (!m_valid)
            {
                bool valid = true;
                valid = valid && ConnectReference<InputMap>(ref m_InputSet);
                m_valid = valid;
            }
        }

        void Start()
        {
            ValidateReferences();

            m_timeSinceSpinInput = 0.0f;
            m_timeSincePitchInput = 0.0f;
            m_timeSinceMoved = 0.0f;

            FocusFollow.UpdateFocusData();

            Vector3 focusPosition = FocusFollow.PrimaryPosition;
            focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);

            m_SmoothFocusPosition.SetNow(focusPosition);

            Vector3 lookFromDir = transform.position - focusPosition;

            // Spin comes from the camera's current offset around the focus, but the pitch this
            // call yields is replaced by the settle angle, so the camera keeps its heading and
            // starts at the settle height.
            MathUtils.CalcAnglesFromDir(lookFromDir, ref m_TargetSpinAngle, ref m_TargetPitchAngle);
            m_TargetPitchAngle = m_pitchSettleAngleDegs * Mathf.Deg2Rad;

            // Distance starts at 1 and grows toward the computed distance through its smoother.
            m_SmoothDistance.SetNow(1);
            m_SmoothFocusOffset.SetNow(lookFromDir);

            m_LookDirection = VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized;

            m_SmoothLookDirection.SetNow(m_LookDirection);

            // Starting the anchor on the focus means nothing is dragged until the focus leaves the
            // dead zone.
            m_DirectionDragPos = focusPosition;

            m_SecondaryBlend.SetNow(0.0f);
        }

        /// <summary>
        /// Runs while spin input is recent: the heading follows the camera's flattened forward and
        /// the anchor jumps to the focus, so auto-tracking later resumes from where the player
        /// aimed.
        /// </summary>
        void ResetLookDirection()
        {
            Vector3 focusPosition = FocusFollow.Position;
            focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
            m_LookDirection = VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized;

            m_SmoothLookDirection.SetNow(m_LookDirection);
            m_DirectionDragPos = focusPosition;
        }

        /// <summary>
        /// Spin angles describe the direction from focus to camera, so the heading is negated
        /// first, which gives the spin that puts the camera behind lookDir; the pitch is discarded.
        /// </summary>
        float GetSpinAngleFromLookDirection(Vector3 lookDir)
        {
            float spin = 0.0f;
            float pitch = 0.0f;

            Vector3 lookFromDir = -lookDir;
            MathUtils.CalcAnglesFromDir(lookFromDir, ref spin, ref pitch);

            return spin;
        }

        public override void UpdateState()
        {
            // Called every frame, so the InputMap connection is retried until it succeeds.
            ValidateReferences();

            if (!PauseManager.IsGamePaused && m_valid && m_InputSet.IsClaimed)
            {
                if (m_LookInput == null)
                {
                    // Fetched once, on the first claimed update, and kept afterwards.
                    m_LookInput = m_InputSet.GetInput<InputAxis2D>("Look");
                }

                m_InputSet.Player.FocusFollow.UpdateFocusData();


                //======================================================
                // find/calculate the secondary focus target

                DSphere secondaryFocus;

                // Searches within m_SecondaryTriggerDistance of the player's focus; when nothing
                // is found, secondaryFocus is filled from the tracked focus further down before it
                // is used.
                bool hasSecondaryFocus = CameraFocusFollowModule.GetGlobalSecondaryFocus(m_InputSet.Player.FocusFollow.Position,
                                                                                         m_SecondaryTriggerDistance, out secondaryFocus);

                //======================================================
                // poll/calculate all inputs

                float deadZone = m_Deadzone;


                //======================================================
                // perform basic tracking of parameter targets

                m_SmoothFocusOffset.SetTrackingRate(m_CameraMoveRate * m_Syrup);

                m_SmoothFocusPosition.SetTrackingRate(m_FocusTrackingRate * m_Syrup);

                m_SmoothLookDirection.SetTrackingRate(m_LookDirectionRate * m_Syrup);
                m_SmoothFloorPitch.SetTrackingRate(m_FloorTrackingRate * m_Syrup);
                m_SmoothDistance.SetTrackingRate(m_DistanceTrackingRate * m_Syrup);

                deadZone = m_SmoothDeadzone.SetAndUpdate(Time.deltaTime, deadZone);

                Vector3 focusPosition = m_InputSet.Player.FocusFollow.Position;
                focusPosition.y = Mathf.Max(focusPosition.y, m_WaterHeight);
                // trackPosition is the smoothed, water-clamped focus that every later step orbits.
                Vector3 trackPosition = m_SmoothFocusPosition.SetAndUpdate(Time.deltaTime, focusPosition);

                // if we're lagging behind, drag our MovementDirectionTarget behind us

                Vector3 deltaDir = trackPosition - m_DirectionDragPos;

                // With a dead zone of 2 and the anchor 5 units behind, the anchor moves 3 units
                // along deltaDir and ends 2 units behind; its height then snaps to the tracked
                // focus.
                if (deltaDir.magnitude > deadZone)
                {
                    Vector3 drag = deltaDir.normalized * (deltaDir.magnitude - deadZone);
                    m_DirectionDragPos += drag;
                    m_DirectionDragPos.y = trackPosition.y;

                    // Apply our direction changes to our look direction tracking quaternion

                    m_LookDirection = VectorUtils.ProjectOntoPlane(deltaDir.normalized, VectorUtils.up3);

                    // minSpin puts the camera behind the new heading; the whiskers probe a trial
                    // pose built at that spin, the current target pitch and the smoothed floor
                    // pitch.
                    float minSpin = GetSpinAngleFromLookDirection(m_LookDirection);

                    var state = CalculateState(trackPosition,
                                                  minSpin,
                                                  m_TargetPitchAngle,
                                                  (float)m_SmoothFloorPitch,
                                                  secondaryFocus);

                    float deltaSpinAngle = CheckWhiskersForSpin(state);

                    if (Mathf.Abs(deltaSpinAngle) > 0)
                    {
                        // A nonzero whisker result turns the heading; the negation turns the
                        // focus-to-camera direction from CalcDirFromAngles back into a heading.
                        Vector3 targetLookHeading = MathUtils.CalcDirFromAngles(deltaSpinAngle + minSpin, 0);
                        m_LookDirection = -targetLookHeading;
                    }

                    m_SmoothLookDirection.Value = m_LookDirection;
                }

                // A focus radius of 1 and m_Distance of 6 give 7; a secondary focus 9 units away
                // with radius 2 raises this to max(7, 11) = 11.
                float finalDistance = m_InputSet.Player.FocusFollow.Radius + m_Distance;

                if (hasSecondaryFocus)
                {
                    Vector3 deltaDist = secondaryFocus.position - trackPosition;
                    finalDistance = Mathf.Max(finalDistance, deltaDist.magnitude + secondaryFocus.radius);

                    m_SecondaryBlend.SetAndUpdate(Time.deltaTime, 0.5f);
                }
                else
                {
                    // Without a secondary focus, its position becomes the tracked focus and the
                    // blend target drops to 0, so the framed point eases back onto the player.
                    secondaryFocus.position = trackPosition;
                    secondaryFocus.radius = m_InputSet.Player.FocusFollow.Radius;

                    m_SecondaryBlend.SetAndUpdate(Time.deltaTime, 0.0f);
                }

                m_SmoothSecondaryPosition.SetAndUpdate(Time.deltaTime, secondaryFocus.position);

                m_SmoothDistance.SetAndUpdate(Time.deltaTime, finalDistance);

                m_SmoothLookDirection.Update(Time.deltaTime);


                //======================================================
                // process pitch limits

                float pitchMax = Mathf.Deg2Rad * Mathf.Max(m_pitchMaxDegs, m_pitchMinDegs);
                // Max and Min keep the range valid even if the two limits are entered the wrong
                // way round.
                float pitchMin = Mathf.Deg2Rad * Mathf.Min(m_pitchMaxDegs, m_pitchMinDegs);


                // CalcFloorPitchAngRads overwrites this through ref with the raw averaged ground
                // normal, which becomes the smoother's target; the smoothed value is read back
                // after the update.
                Vector3 groundNormal = m_SmoothGroundNormal;

                //========================================================
                // calculate pitch of the floor

                m_SmoothFloorPitch.Value = CalcFloorPitchAngRads(trackPosition,
                                                                    VectorUtils.ProjectOntoPlane(transform.forward, VectorUtils.up3).normalized,
                                                                    ref groundNormal);

                m_SmoothFloorPitch.Update(Time.deltaTime);
                m_SmoothGroundNormal.Value = groundNormal;
                m_SmoothGroundNormal.Update(Time.deltaTime);
           

                groundNormal = m_SmoothGroundNormal;
                float floorPitchAng = m_SmoothFloorPitch;


                //===================================================
                // update movement tracking

                Vector3 focusVelocity = m_InputSet.Player.FocusFollow.RawVelocity;

                Vector3 focusPlaneMovement = VectorUtils.ProjectOntoPlane(focusVelocity, groundNormal);

                float focusPlaneMovementMagnitude = focusPlaneMovement.magnitude;

                // Velocity is measured within the ground plane, so motion along the surface normal
                // does not count; a magnitude above 0.2 counts as moving.
                if (focusPlaneMovementMagnitude > 0.2f)
                {
                    m_timeSinceMoved = 0;
                }
                else
                {
                    m_timeSinceMoved += Time.deltaTime;
                }

                //===============================================
                // grab input

                float inputX = m_LookInput.Value.x * Time.deltaTime * m_XInputScale;
                // Full x input for 0.016 s at scale 3 adds 0.048 rad of spin. Vertical input is
                // negated before it is added to pitch.
                float inputY = -m_LookInput.Value.y * Time.deltaTime * m_YInputScale;

                // Any input beyond this tiny threshold restarts the idle timer for that axis.
                if (Mathf.Abs(inputX) > 0.00001f)
                {
                    m_timeSinceSpinInput = 0;
                }
                else
                {
                    m_timeSinceSpinInput += Time.deltaTime;
                }

                if (Mathf.Abs(inputY) > 0.00001f)
                {
                    m_timeSincePitchInput = 0;
                }
                else
                {
                    m_timeSincePitchInput += Time.deltaTime;
                }

                float calcSpinAngle = m_TargetSpinAngle + inputX;
                // Spin is unbounded, but pitch is clamped to the configured limits.
                float calcPitchAngle = Mathf.Clamp(m_TargetPitchAngle + inputY, pitchMin, pitchMax);

                //==========================================
                // pitch autotracking

                if (m_timeSincePitchInput >= m_PitchAutoTrackWaitTime && m_timeSinceMoved < 0.2f)
                {
                    // slowly rotate our height to settle into the height-angle

                    float deltaPitch = m_pitchSettleAngleDegs * Mathf.Deg2Rad - calcPitchAngle;
                    // Pitch auto-tracking needs pitch input idle past its wait time and the focus
                    // to have moved within the last 0.2 s. It then steps toward the settle angle
                    // at a capped speed: 30 degrees per second at 0.02 s per frame moves at most
                    // 0.6 degrees.
                    float angleSpeed = m_PitchCorrectSpeedDegsPerSec * Mathf.Deg2Rad * Time.deltaTime;

                    deltaPitch = Mathf.Clamp(deltaPitch, -angleSpeed, angleSpeed);

                    calcPitchAngle += deltaPitch;
                }

                //==========================================
                // spin autotracking

                if (m_timeSinceSpinInput >= m_SpinAutoTrackWaitTime)
                {
                    // After spin input has been idle long enough, the camera swings behind the
                    // smoothed heading at no more than m_SpinSpeedLimitDegsPerSec; 110 degrees per
                    // second at 0.02 s is 2.2 degrees a frame. While spin input is recent, the
                    // heading is reset instead.
                    if (m_timeSinceMoved < 0.2f)
                    {
                        var state = CalculateState(trackPosition,
                                                      calcSpinAngle,
                                                      calcPitchAngle,
                                                      m_SmoothFloorPitch,
                                                      secondaryFocus);

                        float flattenActive = Mathf.Clamp01((focusPlaneMovement.magnitude - 1) / 3.0f);
                        flattenActive *= flattenActive;

                        float minSpin = GetSpinAngleFromLookDirection(m_SmoothLookDirection.Value);

                        float deltaSpinAngle = MathUtils.CalcMinAngleDif(calcSpinAngle, minSpin);

                        float maxAngularSpeedRads = m_SpinSpeedLimitDegsPerSec * Time.deltaTime * Mathf.Deg2Rad;

                        deltaSpinAngle = Mathf.Clamp(deltaSpinAngle, -maxAngularSpeedRads, maxAngularSpeedRads);

                        calcSpinAngle += deltaSpinAngle;
                    }
                }
                else
                {
                    ResetLookDirection();
                }

                //======================================================
                // set final target angles

                float finalPitchAngle = Mathf.Clamp(calcPitchAngle + floorPitchAng, Mathf.Deg2Rad * -80, Mathf.Deg2Rad * 80);

                //======================================================
                // smooth motion the spin change angle

                Vector3 targetOffset = MathUtils.CalcDirFromAngles(calcSpinAngle, finalPitchAngle);

                // The offset uses pitch plus floor pitch clamped to ±80 degrees, which keeps it
                // off the vertical, where LookRotation with world up has no defined heading.
                m_SmoothFocusOffset.Value = targetOffset;
                m_SmoothFocusOffset.Update(Time.deltaTime);

                // The stored angles exclude floor pitch, so the slope does not accumulate into
                // them from frame to frame.
                m_TargetPitchAngle = calcPitchAngle;
                m_TargetSpinAngle = calcSpinAngle;


                //======================================================
                // recalculate our final state

                CamPosRot resultCamState = CalculateState(trackPosition,
                                                                m_SmoothFocusOffset,
                                                                secondaryFocus);

                // The final pose is built from the smoothed offset rather than the raw target
                // angles.
                Vector3 resultPosition = resultCamState.position;
                Quaternion resultRotation = resultCamState.rotation;


                //===========================
                // correct the camera for terrain, and other interference

                CorrectForCollisions(trackPosition + VectorUtils.up3 * 0.5f, 
                    ref resultPosition, 
                    ref resultRotation, m_RaycastTestSet, 0.5f);

                // CorrectForCollisions has already adjusted the pose, testing against
                // m_RaycastTestSet from half a unit above the tracked focus. The pose is then
                // written and sent to ApplyState with world up and a fixed field of view.
                transform.rotation = resultRotation;
                transform.position = resultPosition;


                // sending our camera state to the gameplay camera controller

                ApplyState(resultPosition, VectorUtils.up3, m_FieldOfViewDegs);
                m_RailBlendAmount.Update(Time.deltaTime);
            }
        }


        /// <summary>
        /// focusPos is the blended point the pose was built around, and the whiskers cast from it.
        /// </summary>
        public struct CamPosRot
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 focusPos;
        }

        /// <summary>
        /// Adds floor pitch to pitch, clamps the sum to ±80 degrees, converts the angles to an
        /// offset direction and delegates.
        /// </summary>
        CamPosRot CalculateState(Vector3 focusPosition, float spinAngle, float pitchAngle, float floorPitchAngle, DSphere secondary)
        {
            float finalPitch = Mathf.Clamp(pitchAngle + floorPitchAngle, Mathf.Deg2Rad * -80, Mathf.Deg2Rad * 80);

            Vector3 finalOffset = MathUtils.CalcDirFromAngles(spinAngle, finalPitch);

            return CalculateState(focusPosition, finalOffset, secondary);
        }

        /// <summary>
        /// Blends the focus toward the smoothed secondary position by m_SecondaryBlend and steps
        /// out along the offset by the smoothed distance. It then faces back at the blended focus
        /// and tilts by the framing pitch. An offset of (0,0,-1) at distance 7 from the origin
        /// gives position (0,0,-7) looking along +z.
        /// </summary>
        CamPosRot CalculateState(Vector3 focusPos, Vector3 finalOffset, DSphere secondary)
        {
            CamPosRot state = new CamPosRot();
            float distance = m_SmoothDistance.Value;

            Vector3 focusPosition = Vector3.Lerp(focusPos, m_SmoothSecondaryPosition.Value, (float)m_SecondaryBlend);

            Vector3 finalPos = focusPosition + (finalOffset * distance);

            Vector3 finalDirection = (focusPosition - finalPos).normalized;

            Quaternion finalRotation = Quaternion.LookRotation(finalDirection, VectorUtils.up3) * Quaternion.Euler(m_framingPitchDegs, 0, 0);


            state.position = finalPos;
            state.rotation = finalRotation;
            state.focusPos = focusPosition;

            return state;
        }

        /// <summary>
        /// Casts five ray pairs from the focus, at 6 to 30 degrees either side of the direction
        /// back toward the camera, out to the smoothed distance. Hits outside half the field of
        /// view, as seen from the camera, are dropped. Each remaining hit adds 6 degrees scaled by
        /// nearness and steepness. The result, in radians, is the right-side sum minus the
        /// left-side sum, so it never exceeds 30 degrees either way.
        /// </summary>
        float CheckWhiskersForSpin(CamPosRot state)
        {
            RaycastHit hit;

            LayerMask layerMask = m_RaycastTestSet;

            Vector3 focusPosition = state.focusPos;
            Vector3 forward = state.rotation.Forward();
            Vector3 right = VectorUtils.ProjectOntoPlane(state.rotation.Right(), VectorUtils.up3).normalized;

            Vector3 dir;

            float distance = m_SmoothDistance.Value;

            float deltaAngle = 0;
            float deltaAngleOther = 0;

            float deltaStep = 6.0f * Mathf.Deg2Rad;

            for (int i = 1; i < 6; i++)
            {
                float angleMult = i * deltaStep;
                float weight = 1.0f;

                // A positive angle leans toward the camera's flattened right; the mirrored cast
                // below leans toward its left.
                dir = -forward * Mathf.Cos(angleMult) + right * Mathf.Sin(angleMult);

                bool raycastHit = Physics.Raycast(focusPosition, dir, out hit, distance, layerMask,
                                                    QueryTriggerInteraction.Ignore);

                if (raycastHit)
                {
                    Vector3 relativeHitPosition = hit.point - state.position;

                    // Angle between the camera's forward and the direction from the camera to the
                    // hit point.
                    float angleSpan = Mathf.Acos(Vector3.Dot(relativeHitPosition.normalized, state.rotation.Forward())) * Mathf.Rad2Deg;

                    if (angleSpan > m_FieldOfViewDegs * 0.5f)
                    {
                        raycastHit = false;
                    }
                }

                if (raycastHit)
                {
                    // Nearness is 1 at the focus and 0 at full distance. The corner factor is 1
                    // for |normal.y| up to 1/6 and reaches 0 on flat floors or ceilings; at
                    // normal.y 0.5 it is 0.6. A right-side hit halfway out on a vertical wall adds
                    // 3 degrees.
                    float nearnessFactor = Mathf.Clamp01(1 - (hit.distance / distance));
                    float cornerFactor = 1 - Mathf.Clamp01(Mathf.Abs(hit.normal.y) * 1.2f - 0.2f);

                    deltaAngle += weight * nearnessFactor * cornerFactor * deltaStep;
                }
                else
                {
                }

                dir = -forward * Mathf.Cos(angleMult) + right * Mathf.Sin(-angleMult);

                raycastHit = Physics.Raycast(focusPosition, dir, out hit, distance, layerMask,
                                                QueryTriggerInteraction.Ignore);

                if (raycastHit)
                {
                    Vector3 relativeHitPosition = hit.point - state.position;

                    float angleSpan = Mathf.Acos(Vector3.Dot(relativeHitPosition.normalized, state.rotation.Forward())) * Mathf.Rad2Deg;

                    if (angleSpan > m_FieldOfViewDegs * 0.5f)
                    {
                        raycastHit = false;
                    }
                }


                if (raycastHit)
                {
                    float nearnessFactor = Mathf.Clamp01(1 - (hit.distance / distance));
                    float cornerFactor = 1 - Mathf.Clamp01(Mathf.Abs(hit.normal.y) * 1.2f - 0.2f);

                    deltaAngleOther += weight * nearnessFactor * cornerFactor * deltaStep;
                }
                else
                {
                }
            }

            return deltaAngle - deltaAngleOther;
        }

        /// <summary>
        /// Walks ten steps of about one unit along forward over the ground. Each step casts down
        /// from one unit above the current point, reaching up to 2 units, and sums the hit normals.
        /// It bends the walk direction onto the surface while keeping it in forward's vertical
        /// plane, then casts toward one unit ahead and one unit up, stopping at any hit.
        /// </summary>
        float CalcFloorPitchAngRads(Vector3 position, Vector3 forward, ref Vector3 groundNormal)
        {
            Vector3 down = -VectorUtils.up3;
            Vector3 vec = VectorUtils.up3;

            RaycastHit hit;

            Vector3 normal = VectorUtils.zero3;
            Vector3 point = position;

            Vector3 fwd = forward;
            Vector3 fwdTangent = Vector3.Cross(forward, VectorUtils.up3);
            
            for (int i = 0; i < 10; i++)
            {
                if (Physics.Raycast(point + vec, down, out hit, 2.0f, m_RaycastTestSet.value,
                                                    QueryTriggerInteraction.Ignore))
                {
                    normal += hit.normal;
                    point = hit.point;

                    fwd = VectorUtils.ProjectOntoPlane(fwd, hit.normal).normalized;
                    fwd = VectorUtils.ProjectOntoPlane(fwd, fwdTangent).normalized;
                }
                else
                {
                }

                Vector3 injectPoint = (point + fwd);
                Vector3 endSample = injectPoint + vec;

                Vector3 sampleDir = endSample - point;

                if (Physics.Raycast(point, sampleDir.normalized, out hit, sampleDir.magnitude, m_RaycastTestSet.value,
                                                    QueryTriggerInteraction.Ignore))
                {
                    point = hit.point;
                }
                else
                {
                    point = injectPoint;
                }
            }

            groundNormal = normal.normalized;

            // Flat ground gives a dot of 0 and a pitch of 0; ground rising ahead tilts the normal
            // back, so a dot of -0.17 gives about -9.8 degrees before clamping. With no ground
            // hits the normal is zero, so the pitch is 0.
            float floorPitchAng = -(Mathf.Acos(Vector3.Dot(groundNormal, forward)) - Mathf.PI / 2.0f);

            floorPitchAng = Mathf.Clamp(floorPitchAng, m_floorPitchMinDegs * Mathf.Deg2Rad, m_floorPitchMaxDegs * Mathf.Deg2Rad);

            return floorPitchAng;
        }

        /// <summary>
        /// Rotation facing along the offset direction given by the stored target angles with world
        /// up, ignoring smoothing and floor pitch.
        /// </summary>
        Quaternion GetTargetRotationNoSmoothing()
        {
            Vector3 lookFromDir = MathUtils.CalcDirFromAngles(m_TargetSpinAngle, m_TargetPitchAngle);

            return Quaternion.LookRotation(lookFromDir, VectorUtils.up3);
        }
    }
}
