using UnityEngine;

public class ThirdPersonCameraMk3 : Discord.CameraMonoBehaviour
{
    private Discord.InputAxis2D m_LookInput = null;
    private Discord.InputMap  m_InputSet = null;
    private bool                        m_valid = false;
    

    public float                    m_FieldOfViewDegs = 60.0f;
    public float                    m_DesiredDistance = 7.0f;           // distance to maintain to focus position
    public float                    m_DesiredDistanceError = 2.0f;      // allowable error on distance - for smoothing
    public float                    m_PositionTimeConstant = 1.0f;      // time to stabilise & track a moving focus
    public float                    m_OrientationTimeConstant = 1.0f;   // time to track focus orientation
    public bool                     m_SetDesiredPosition = true;        // If set, skip accelleration calc and just set position
    public bool                     m_SetDesiredOrientation = true;     // If set, skip accelleration calc and just set orientation
    public bool                     m_FixOrientation = false;
    public bool                     m_SimpleOrientation = false;        // use simple version of orientation time constant


    public float                    m_XInputScale = 0.4f;
    public float                    m_YInputScale = 0.2f;
    public float                    m_PositionTrackingRate = 1.0f;           // Measured by the Smoothposition Tracking Rate
    public float                    m_DirectionTrackingRate = 1.0f;          // Measured by the Smoothdirection Tracking Rate
    public float                    m_FramingPitchTrackingRate = 1.0f;

    public AnimationCurve           m_PitchParam_DistanceScale  = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
    public AnimationCurve           m_PitchParam_OribitPitchDegs  = new AnimationCurve(new Keyframe(0f, -20f), new Keyframe(1f, 70f));
    public AnimationCurve           m_PitchParam_CameraPitchDegs  = new AnimationCurve(new Keyframe(0f, -20f), new Keyframe(1f, -70f));

    private Discord.SmoothPosition       m_SmoothPosition = new Discord.SmoothPosition(1f);
    private Discord.SmoothDirection       m_SmoothDirection = new Discord.SmoothDirection(1f);

    private Vector3                 m_DesiredPosition;
    private Vector3                 m_DesiredVelocity;
    private Quaternion              m_DesiredOrientation;
    private Rigidbody               m_Body = null;
    private bool                    m_ApplyImpulses = false;
    private float                   m_CurrentPitchParam = 0f;
    private float                   m_SpinInput = 0f;
    
    public float                    m_orAngle;
    public Vector3                  m_DeltaVOr;
    public float                    m_orAVDotForward;
    
    protected void OnClaimed(Discord.PlayerSession player)
    {
        // Subscribe to camera control input
        m_LookInput = m_InputSet.GetInput<Discord.InputAxis2D>("Look");
    }

    protected void OnReleased()
    {
        m_LookInput = null;
    }

    void ValidateReferences()
    {
        // The lookup is retried every update until the InputMap connects. The player callbacks are
        // added only once, on the first success.
        if(!m_valid)
        {
            // check to see if all references are valid
            bool valid = true;
            
            valid &= ConnectReference<Discord.InputMap>(ref m_InputSet);            // control input

            if(valid)
            {
                m_InputSet.AddPlayerCallbacks(OnClaimed, OnReleased);
            }

            m_valid = valid;
        }
    }

    // Use this for initialization
    void Start()
    {    
        ValidateReferences();	

        m_Body = GetComponent<Rigidbody>();    
    }
    
    public override void OnCameraActivation()
    {
    }
    
    public void HandleInput()
    {
        Vector2 inputVal = m_LookInput.Value;
        // A small dead zone stops stick drift from moving the pitch. Spin below still takes the
        // raw x value.
        if(inputVal.magnitude > 0.01f)
        {
            float delta = m_YInputScale * Time.deltaTime * inputVal.y;
            // The pitch parameter stays within 0 to 1, the key range of the three pitch curves.
            m_CurrentPitchParam = Mathf.Clamp01(m_CurrentPitchParam + delta);
        }

        m_SpinInput = inputVal.x * m_XInputScale; 
    }

    public override void UpdateState()
    {
        ValidateReferences();

        // The desired pose is only refreshed when a player has claimed the input and a Rigidbody
        // exists. Otherwise FixedUpdate stops driving the body.
        if (!Discord.PauseManager.IsGamePaused && m_valid && m_InputSet.IsClaimed && m_Body != null)
        {
            HandleInput();

            // Set the tracking rate
            m_SmoothPosition.SetTrackingRate(m_PositionTrackingRate);
            m_SmoothDirection.SetTrackingRate(m_DirectionTrackingRate);

            // what should we focus on
            m_InputSet.Player.FocusFollow.UpdateFocusData();
            Vector3 focusPos = m_InputSet.Player.FocusFollow.Position;
            m_DesiredVelocity = m_InputSet.Player.FocusFollow.Velocity;

            CalculateDesiredPosition(focusPos, out m_DesiredPosition, out m_DesiredOrientation);
            // final work
            m_ApplyImpulses = true;

            if(m_SetDesiredOrientation && !m_FixOrientation)
            {
                // The rotation is set early, then overwritten below by the smoothed direction.
                transform.rotation = m_DesiredOrientation;
            }

            //Use new Smooth position class
            m_SmoothPosition.SetAndUpdate(Time.deltaTime, transform.position);
            m_SmoothDirection.Value = Discord.QuaternionExtensions.Forward(m_DesiredOrientation);
            m_SmoothDirection.Update(Time.deltaTime);
            Vector3 smoothedPosition = (Vector3)m_SmoothPosition;
            Vector3 desiredGradient = (Vector3)m_SmoothDirection;
            // LookRotation needs a nonzero direction, so this relies on the smoothed forward being
            // nonzero.
            Quaternion smoothedQuat = Quaternion.LookRotation(desiredGradient);
            transform.rotation = smoothedQuat;
            ApplyState(smoothedPosition, smoothedQuat, m_FieldOfViewDegs);
        }
        else
        {
            m_ApplyImpulses = false;
        }
    }

    void FixedUpdate()
    {
        if (m_ApplyImpulses)
        {
            Vector3 accelleration = GetAccelerationToTarget(m_DesiredPosition - m_Body.position, m_Body.velocity, m_DesiredVelocity, m_PositionTimeConstant);
            // The result is an acceleration, so it is scaled by the fixed step to get the velocity
            // change that ForceMode.VelocityChange expects.
            accelleration *= Time.fixedDeltaTime;

            if (m_SetDesiredPosition)
            {
                m_Body.velocity = Discord.VectorUtils.zero3;
                m_Body.position = m_DesiredPosition;
            }
            else
            {
                m_Body.AddForce(accelleration, ForceMode.VelocityChange);
            }

            // Our orientation control will always try to take the longest route to get to its target
            // To address this, if the dot of our current rotation and desired is negative, then we
            // invert our desired angle.
            if(Quaternion.Dot(m_Body.rotation, m_DesiredOrientation) < 0)
            {
                m_DesiredOrientation.x *= -1.0f;
                m_DesiredOrientation.y *= -1.0f;
                m_DesiredOrientation.z *= -1.0f;
                m_DesiredOrientation.w *= -1.0f;
            }

            Quaternion orientationErrorQuat = m_DesiredOrientation * Quaternion.Inverse(m_Body.rotation);
            Vector3 Axis;
            float Angle;
            orientationErrorQuat.ToAngleAxis(out Angle, out Axis);
            m_orAngle = Angle;

            // ToAngleAxis returns 0 to 360 degrees. Wrapping to -180..180 makes the controller
            // turn the short way, for example 270 becomes -90 about the same axis.
            while (Angle > 180.0f) 	
               	Angle = Angle - 360.0f;

            accelleration = GetAccelerationToTarget(Axis * Angle * Mathf.Deg2Rad, m_Body.angularVelocity, Discord.VectorUtils.zero3, m_OrientationTimeConstant);
            m_DeltaVOr = accelleration;
            accelleration *= Time.fixedDeltaTime;
            
            if(!m_SetDesiredOrientation)
            {
                if(m_SimpleOrientation)
                {
                    // The rate is chosen to close the remaining angle in one time constant. For
                    // example, a 90 degree error with T = 0.5 gives about 3.14 rad/s.
                    Vector3 simpleAngularVelocity = Axis * Angle * Mathf.Deg2Rad / m_OrientationTimeConstant;
                    m_Body.angularVelocity = simpleAngularVelocity;
                }
                else 
                {
                    m_Body.AddTorque(accelleration, ForceMode.VelocityChange);
                }
            }

            if (m_SetDesiredOrientation)
            {
                m_Body.angularVelocity = Discord.VectorUtils.zero3;

                if(!m_FixOrientation)
                {
                    m_Body.rotation = m_DesiredOrientation;
                }
            }
        }
    }

    // Tries to keep the camera in a position that it would be, trying to follow the character
    // that isn't subject to our erroring rotation (instead our last desired rotation).
    // Returns desired position and orientation for this frame.
    void CalculateDesiredPosition(Vector3 focusPos, out Vector3 position, out Quaternion orientation)
    {
        float parameterValue = m_CurrentPitchParam;
        float orbitPitch = m_PitchParam_OribitPitchDegs.Evaluate(parameterValue);
        float cameraPitch = m_PitchParam_CameraPitchDegs.Evaluate(parameterValue);
        float distanceScale = m_PitchParam_DistanceScale.Evaluate(parameterValue);

        Vector3 forward = -1.0f * Discord.QuaternionExtensions.Forward(m_Body.rotation);
        // This overwrites the value from the line above. Spin is measured from the focus to the
        // body's last position, not from the camera's facing.
        forward = m_Body.position - focusPos;
        // The offset is flattened so that spin and orbit pitch are computed in the horizontal
        // plane.
        forward.y = 0;

        // Apply right stick X input for spin control
        Vector3 right90 = new Vector3(forward.z, 0, -forward.x);
        right90 = right90.normalized;
        forward += right90 * (Time.deltaTime * m_SpinInput);

        float horizDistance = forward.magnitude;
        // The orbit pitch is applied as height over the horizontal radius. For example, a radius
        // of 7 at 45 degrees gives a height of 7. Pitches near ±90 degrees make the tangent blow
        // up.
        forward.y = horizDistance * Mathf.Tan(orbitPitch * Mathf.Deg2Rad);
        forward.Normalize();
        
        // We need our position to be continuous, so looking at the last frame's position 
        // rather than the camera's is the better reference.
        float actualDistance = Vector3.Dot(m_Body.position - focusPos, forward);

        // The actual distance is kept within the error band around the desired distance, then
        // scaled by the pitch curve. With 7 ± 2, an actual distance of 12 becomes 9, and 3 becomes
        // 5.
        float desiredDistance = Mathf.Clamp(actualDistance, m_DesiredDistance - m_DesiredDistanceError, m_DesiredDistance + m_DesiredDistanceError) * distanceScale;
        position = focusPos + (desiredDistance * forward);
        
        // Orientation looks from the body toward the focus, then tilts by the camera pitch curve.
        orientation = Quaternion.LookRotation(focusPos - m_Body.position, Discord.VectorUtils.up3) * Quaternion.Euler(cameraPitch, 0, 0);

    }

    // Gives accelleration required to get to the target offset in a time.
    private Vector3 GetAccelerationToTarget(Vector3 targetOffset, Vector3 currentVelocity, Vector3 targetVelocity, float timeConstant)
    {
        // A PD gain set based on the time constant T. With T = 1 the gains are 6 on the offset, -4
        // on the current velocity and -2 on the target velocity. Halving T quadruples the offset
        // gain and doubles the velocity gains. T must be nonzero or the gains become infinite.
        float k1 = 6.0f / (timeConstant * timeConstant);
        float k2 = -4.0f / timeConstant;
        float k3 = -2.0f / timeConstant;

        return (k1 * targetOffset) + (k2 * currentVelocity) + (k3 * targetVelocity);
    }
}
