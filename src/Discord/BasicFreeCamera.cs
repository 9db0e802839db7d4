/*
 * Flies a camera from the claimed InputMap's "Move" and "Look" two-axis inputs, which are fetched
 * on claim and cleared on release. On a full update it moves a raw target position in
 * camera-relative space and turns a target direction, either from look input or toward the
 * player's primary focus. It then steps the position, direction and field-of-view smoothers and
 * writes the result to the transform. Otherwise it copies the current camera state and snaps every
 * smoother to it, so control later resumes from that pose. Each active frame ends by passing the
 * position, the orientation's local up and the smoothed field of view to ApplyState.
 */
using UnityEngine;

namespace Discord
{
    public class BasicFreeCamera : CameraMonoBehaviour
    {
        public float m_moveSpeed = 10.0f;
        public float m_boostSpeed = 200.0f;
        public float m_turnSpeed = 1.0f;
        public float m_fovSpeed = 10.0f;
        /// <summary>
        /// When set, the step length is scaled game time converted back toward real time; otherwise
        /// it is measured from the wall clock.
        /// </summary>
        public bool m_sloMoCompatible = false;
        public bool m_invert = false;

        /// <summary>
        /// Raw goal position accumulated from move input; m_TargetPosition trails it.
        /// </summary>
        public Vector3 m_CurrTargetPos = VectorUtils.zero3;

        public SmoothPosition m_TargetPosition = new SmoothPosition(2.0f);
        public SmoothDirection m_TargetDirection = new SmoothDirection(2.0f);
        public SmoothFloat m_TargetFov = new SmoothFloat(2.0f, 0);
        public float m_HeightChangeSpeed = 15.0f;

        public float m_SpeedScale = 1.0f;
        public float m_SpeedScaleMove = 1.0f;

        public float m_teleportDistance = 10.0f;

        private GravityOrientation m_orientation;
        private bool m_valid = false;

        public Transform[] m_playerParts;

        public bool m_lockPosition;
        public bool m_lookAtPlayer;
        public bool m_slowMotion;

        InputAxis2D m_MoveInput = null;
        InputAxis2D m_LookInput = null;
        InputMap m_InputSet;

        /// <summary>
        /// The short-circuit &amp;&amp; stops at the first reference that fails, and m_valid
        /// latches once both connect, so later calls return at once.
        /// </summary>
        protected void ValidateReferences()
        {
            if (!m_valid)
            {
                bool valid = true;
                valid = valid && ConnectOrAddReference<GravityOrientation>(ref m_orientation);
                valid = valid && ConnectReference<InputMap>(ref m_InputSet);
                m_valid = valid;
            }
        }

        void Start()
        {
            ValidateReferences();
        }

        protected override void OnClaimedByPlayer(PlayerSession player)
        {
            ValidateReferences();
            m_MoveInput = m_InputSet.GetInput<InputAxis2D>("Move");
            m_LookInput = m_InputSet.GetInput<InputAxis2D>("Look");
            // Restarting the clock here keeps the first unscaled step from spanning the whole time
            // the camera was unclaimed.
            m_lastFrameTime = Time.realtimeSinceStartup;
        }

        public override void OnCameraActivation()
        {
            // A camera switched back in measures its first step from here, not from its last update.
            m_lastFrameTime = Time.realtimeSinceStartup;
        }

        protected override void OnReleasedByPlayer(int playerID)
        {
            m_MoveInput = null;
            m_LookInput = null;
        }

        float m_lastFrameTime = 0.0f;

        public override void UpdateState()
        {
            if (m_valid && m_InputSet.IsClaimed)
            {
                m_InputSet.Player.FocusFollow.UpdateFocusData();

                float deltaTime = Time.deltaTime;

                if (NeedsFullUpdate)
                {
                    if (m_sloMoCompatible)
                    {
                        // Dividing by timeScale undoes slow motion: 0.005 s at timeScale 0.25
                        // gives 0.02 s. At or below 0.01, including a pause at 0, a fixed 0.02 s
                        // step avoids dividing by a near-zero value.
                        deltaTime = Time.timeScale > 0.01f ? Time.deltaTime / Time.timeScale : 0.02f;
                    }
                    else
                    {
                        // Wall-clock time since the last update, claim or activation, so frames skipped
                        // while not fully updating do not accumulate into one jump.
                        deltaTime = Time.realtimeSinceStartup - m_lastFrameTime;
                    }

                    float moveSpeed = 0.0f;
                    float heightSpeed = 0.0f;

                    {
                        moveSpeed += m_moveSpeed;
                        heightSpeed += m_HeightChangeSpeed;
                    }

                    float zoomLevel = 0.0f;
                    float zoomTarget = 0.0f;
                    float zoomChange = zoomLevel - zoomTarget;

                    if (Mathf.Abs(zoomChange) > 0.01f)
                    {
                        m_TargetFov.Value = m_TargetFov.Value - zoomChange * m_fovSpeed;
                    }

                    if (!m_lockPosition)
                    {
                        float heightForward = 0.0f;

                        float moveRight = m_MoveInput.Value.x;
                        float moveForward = m_MoveInput.Value.y;

                        // Input x is right and y is forward, rotated by the current camera
                        // rotation so travel follows the view; full forward input for 0.1 s at
                        // speed 10 advances the target 1 unit.
                        m_CurrTargetPos += transform.rotation * new Vector3(moveRight, heightForward, moveForward) * deltaTime * moveSpeed;

                        m_TargetPosition.Value = m_CurrTargetPos;
                    }

                    if (m_lookAtPlayer)
                    {
                        // The direction is kept in the gravity orientation's local frame, which
                        // the final LookRotation maps back with Local2World.
                        Vector3 primaryPosition = m_InputSet.Player.FocusFollow.PrimaryPosition;

                        // find our focus direction
                        Vector3 focusDir = (primaryPosition - transform.position).normalized;

                        // set that as the movement target
                        m_TargetDirection.Value = m_orientation.World2Local * focusDir;
                    }
                    else
                    {
                        float turnRight = 0.0f;
                        float turnUp = 0.0f;

                        {
                            turnRight = m_LookInput.Value.x;
                            turnUp = m_LookInput.Value.y;

                            if (m_invert)
                            {
                                turnUp *= -1;
                            }
                        }

                        // Look deltas are input times deltaTime times m_turnSpeed, so the turn
                        // rate does not depend on frame rate.
                        m_TargetDirection.AddFromAngles(turnRight * deltaTime * m_turnSpeed, turnUp * deltaTime * m_turnSpeed);
                    }

                    m_lastFrameTime = Time.realtimeSinceStartup;

                    // Field of view and position share m_SpeedScaleMove while direction uses
                    // m_SpeedScale, each doubled into a tracking rate.
                    m_TargetFov.SetTrackingRate(m_SpeedScaleMove * 2);
                    m_TargetDirection.SetTrackingRate(m_SpeedScale * 2);
                    m_TargetPosition.SetTrackingRate(m_SpeedScaleMove * 2);

                    // Targets are set before the smoothers step, so this frame's input already
                    // shows in the result.
                    m_TargetFov.Update(deltaTime);
                    m_TargetDirection.Update(deltaTime);
                    m_TargetPosition.Update(deltaTime);

                    transform.position = m_TargetPosition.Value;
                    // Using the orientation's LocalUp as up makes the camera's roll follow that
                    // orientation rather than world up.
                    transform.rotation = Quaternion.LookRotation(m_orientation.Local2World * m_TargetDirection.Value, m_orientation.LocalUp);
                }
                else
                {
                    // The raw target and all three smoothers snap to the copied state, so a later
                    // full update starts without jumping back to a stale target.
                    MatchCurrentCameraState();
                    transform.rotation = State.m_Rotation;
                    transform.position = State.Position;

                    m_CurrTargetPos = transform.position;

                    m_TargetDirection.SetNow(m_orientation.World2Local * transform.forward);
                    m_TargetPosition.SetNow(transform.position);
                    m_TargetFov.SetNow(State.m_FieldOfView);
                }

                ApplyState(transform.position, m_orientation.LocalUp, m_TargetFov.Value);
            }
        }
    }
}
