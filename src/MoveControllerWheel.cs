using UnityEngine;
using Discord;
using System.Collections;

public class MoveControllerWheel : PlayerSpecificMonoBehaviour
{
    InputMap      m_Input         = null;
    InputAxis2D   m_MoveInput     = null;
    GameView      m_View          = null; // View of the player. Do not use the active view, since the player could be animating partially into a transition.
    Avatar        m_Avatar        = null;
    Scaler        m_Scaler        = null;
    float         m_AccelerationScale = 1.0f;

    private int m_SandLayer = -1;

    public float  m_MaxAcceleration= 4.0f;
    public float  m_MaxVelocity    = 4.0f;

    // == Vertical collision ==
    public float  m_EyeSpringConstant       = 40.0f;
    public float  m_EyeDampingConstant       = 20.0f;
    public float  m_OnAirInputMultiplier     = 0.5f;
    public float  m_ChargingBreakMultiplier  = 10.0f;
    public float  m_AvatarOffset;
    private float m_AvatarOnGroundTolerance  = 0.1f;

    // == Camera ==
    public float             m_CameraFocusRadius    = 8.8f;

    // == Hill Effect ==
    public AnimationCurve m_HillEffectByDistCurve = new AnimationCurve(
        new Keyframe(-15.0f, 0.8f),
        new Keyframe(0.0f,  1.0f),
        new Keyframe(15.0f, 1.6f));
    public float m_HillEffectDecay           = 1.6f;
    GameFloatValue  m_BubbleFriction         = new GameFloatValue();
    private float   m_HillEffectSum;

    // == Slopes ==
    public float  m_SlipDownSlopeStrength   = 0.1f;
    public float  m_MaxSlopeAngle           = 60.0f; // Degrees!
    public float  m_MaxSlopePenalty         = 0.1f;   // How much of the walk traction do we lose when facing the maximal penalty

    // == Smoothing ==
    public int   m_SmoothSkipFrames         = 1;
    public int   m_SmoothFramesAhead        = 10;
    public float m_SmoothHeightRadii        = 2.1f;
    public float m_MaxSmoothSlopeAngle      = 60.0f; // Degrees!
    public SmoothFloat m_SmoothGroundEffect = new SmoothFloat(0.5f, 0.0f);
    private const float mc_RaycastMultiplier = 1.1f;
    private const float mc_RaycastMinLength  = 5.0f;

    // == Drawing ==
    public AnimationCurve m_StopOnNullInput = new AnimationCurve(
        new Keyframe(0.0f, 1.0f),
        new Keyframe(5.0f, 0.0f));

    // == Collision detection ==
    AvatarEyeCollider m_AvatarCollider;
    LayerMask         m_LayerMask;
    LayerMask         m_SmoothLayerMask;
    float             m_OnAirStart            = 0.0f;
    public float      m_MinLandCollisionTime = 0.2f;

    // == Flying ==
    private float m_FlyingVelMultiplier = 1.0f;

    // == Stuff ==
    private Vector3 m_ExpectedAvatarForward = Vector3.forward;
    private Vector3 m_ApparentAvatarForward = Vector3.forward;

    // == Events ==
    GameEvent             m_SnakeStarted          = new GameEvent();

    public bool m_Debug = false;

    private void OnEnable()
    {
        if (BootLoader.Booted)
        {
            m_SnakeStarted.Signal();
            StartCoroutine(ForceChaseStyle());
        }
    }

    void Start()
    {
        if (BootLoader.Booted)
        {
            ConnectReference(ref m_Input);
            m_MoveInput           = m_Input.GetInput<InputAxis2D>("Move");

            int playerID        = PlayerID;
            if (playerID >= 0)
            {
                m_View    = Singleton<GameViewManager>.Instance.GetFirstPlayerView(playerID);
            }
            else
            {
#if UNITY_EDITOR
                Debug.LogError("There is no player controlling this " + ObjectName + ". " + LogUtils.CurrentStackTrace);
#endif
            }

            m_SandLayer = LayerMask.NameToLayer("Sand");
            m_LayerMask = 1 << LayerMask.NameToLayer("Terrain") |
                          1 << m_SandLayer |
                          1 << LayerMask.NameToLayer("Objects") |
                          1 << LayerMask.NameToLayer("Opponents") |
                          1 << LayerMask.NameToLayer("Plant");
            m_SmoothLayerMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << m_SandLayer;

            m_Avatar = GetComponentInParent<Avatar>();
            m_Scaler = GetComponent<Scaler>();
            m_AvatarCollider = BranchRootMarker.GetComponentFromBranchRoot<AvatarEyeCollider>(transform, false);

            m_ExpectedAvatarForward = m_Avatar.m_Forward.Value;
            m_ApparentAvatarForward = m_ExpectedAvatarForward;

            transform.position = m_Avatar.Body.worldCenterOfMass;
        }
    }
    
    IEnumerator ForceChaseStyle()
    {
        bool running = true;
        while (running)
        {
            if(m_Avatar != null)
            {
                // Set in Update for the head controller, but we don't have that in wheels. :-)
                m_Avatar.Focus.m_chaseStyle = true;
            }

            yield return null;
        }
        yield return null;
    }
    
    void Update()
    {
        AIInterest.DrawAllInterests();

        if (!PauseManager.IsGamePaused)
        {
            m_Avatar.Focus.m_primary = true;
            float maxSpeed = m_MaxVelocity;
            {
                m_Avatar.Focus.m_radius = m_CameraFocusRadius;
                m_Avatar.Focus.m_chaseStyle = true;
                Vector2 moveInput = m_MoveInput;

                if (m_Debug)
                {
                    moveInput = VectorUtils.up2;
                }

                Vector3 viewMappedInput = m_View.MapInputIntoXZViewFlat(moveInput, VectorUtils.up3);
                VectorUtils.LimitLength(ref viewMappedInput, 1.0f);

                Vector3 groundNormal = VectorUtils.ProjectOntoPlane(m_Avatar.GroundNormal, VectorUtils.up3);
                Vector3 avatarVelocity   = VectorUtils.ProjectOntoPlane(m_Avatar.GetVelocity(), VectorUtils.up3);
                float   speed  = avatarVelocity.magnitude;
                float   dotProduct       = Vector3.Dot(groundNormal, avatarVelocity);
                float   hillEffectDecay  = Mathf.Exp(Time.deltaTime * -1.0f * (m_HillEffectDecay / (speed + 0.01f))) * m_HillEffectSum;
                hillEffectDecay += dotProduct * Time.deltaTime;
                m_HillEffectSum = hillEffectDecay;
                Vector3 desiredVelocity  = viewMappedInput * (maxSpeed * m_HillEffectByDistCurve.Evaluate(m_HillEffectSum));
                m_Avatar.DesiredVelocity = desiredVelocity;
                if (viewMappedInput.magnitude > 0.1f)
                {
                    Vector3 normalizedMoveInput = viewMappedInput.normalized;
                    m_ApparentAvatarForward = normalizedMoveInput;
                    if (Vector3.Dot(normalizedMoveInput, m_ExpectedAvatarForward) > Vector3.Dot(normalizedMoveInput, -m_ExpectedAvatarForward))
                    {
                        m_ExpectedAvatarForward = normalizedMoveInput;
                    }
                    else
                    {
                        m_ExpectedAvatarForward = -normalizedMoveInput;
                    }

                    m_Avatar.m_Forward.SetTarget(m_ExpectedAvatarForward);
                }
                else
                {
                    m_Avatar.m_Forward.SetTarget(m_ExpectedAvatarForward);
                }
                m_Avatar.Focus.m_forward = m_ApparentAvatarForward;

                float stopAnimationPercent = 0.0f;
                Scaler scaler = GetComponent<Scaler>();
                if (scaler)
                {
                    stopAnimationPercent = Mathf.Clamp01(m_StopOnNullInput.Evaluate(scaler.m_BubbleCount));
                }

                float moveMagnitude = moveInput.magnitude;
                m_AccelerationScale = Mathf.Clamp01(1.0f - stopAnimationPercent + moveMagnitude);
            }
        }
    }
   
    int CurrentBubbles()
    {
        return (m_Scaler       != null) ? m_Scaler.m_BubbleCount : 0;
    }

    const int m_MaxSphereCastHits = 64;
    RaycastHit[] m_SphereCastHits = new RaycastHit[m_MaxSphereCastHits];

    bool GetClosestSphereHit(Ray ray, float maxDistance, int layerMask, ref RaycastHit result)
    {
        float sphereCastRadius = m_Avatar.EyeRadius * 0.9f;
        int numHits = Physics.SphereCastNonAlloc(ray, sphereCastRadius, m_SphereCastHits, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
        float closestDistance = float.MaxValue;
        int index = -1;

        for (int i = 0; i < numHits; i++)
        {
            RaycastHit hit = m_SphereCastHits[i];
            if (hit.collider.gameObject != m_Avatar.Body.gameObject && hit.distance < closestDistance)
            {
                closestDistance = hit.distance;
                index = i;
            }
        }

        if (index >= 0)
        {
            result = m_SphereCastHits[index];
            result.distance += sphereCastRadius;
            result.point = ray.GetPoint(result.distance);
            return true;
        }

        return false;
    }

    bool GetClosestHit(Ray ray, float maxDistance, LayerMask layerMask, ref RaycastHit result)
    {
        int numHits = 0;
        RaycastHit[] hits = PhysicsUtils.RaycastAllNonAlloc(ray, maxDistance, layerMask, QueryTriggerInteraction.Ignore, out numHits);
        float closestDistance = float.MaxValue;
        int index = -1;

        for (int i = 0; i < numHits; i++)
        {
            RaycastHit hit = hits[i];
            if (hit.collider.gameObject != m_Avatar.Body.gameObject && hit.distance < closestDistance)
            {
                closestDistance = hit.distance;
                index = i;
            }
        }

        if (index >= 0)
        {
            result = hits[index];
            return true;
        }

        return false;
    }

    void FixedUpdate()
    {
        if (m_Avatar.Body == null)
        {
            return;
        }

        float     avatarCorrection      = 0.0f;
        float     eyeHeightMod          = 0.0f;
        float     currentMaxSpeed       = m_MaxVelocity;

        if (m_Avatar.ActiveAttractors)
        {
            eyeHeightMod        = m_Avatar.ActiveAttractors.GetCurrentEyeHeight();
            currentMaxSpeed     = m_Avatar.ActiveAttractors.GetCurrentMaxSpeed();
        }

        Vector3 top = m_Avatar.Body.worldCenterOfMass;

        // Hanging...?
        if (m_Avatar.State.Check(AvatarStateFlag.Hanging))
        {
            m_Avatar.GroundNormal = VectorUtils.up3;
            m_Avatar.GroundPosition = top;
            m_Avatar.GroundSpeed = 0.0f;
            transform.position = top;
            m_Avatar.State.Disable(AvatarStateFlag.OnGround);
            m_Avatar.State.Disable(AvatarStateFlag.OverJumpable);
            m_Avatar.State.Disable(AvatarStateFlag.OverSand);
            return;
        }

        // ----------------------------------------------------------------------------
        // Cast a ray downwards
        // ----------------------------------------------------------------------------
        Ray ray = new Ray();
        RaycastHit hit = new RaycastHit();
        float rayCastLength = Mathf.Max(eyeHeightMod * mc_RaycastMultiplier, mc_RaycastMinLength);

        ray.origin = m_Avatar.Body.worldCenterOfMass;
        ray.direction = VectorUtils.down3;

        float ground          = eyeHeightMod;
        float vertDisplace    = 0.0f;
        bool  collisionEyeGot = false;
        Vector3 hitPoint      = top;
        bool  didHit          = GetClosestSphereHit(ray, rayCastLength, m_LayerMask.value, ref hit);

        float groundHeightEffect = 0.0f;

        if (didHit)
        {
            collisionEyeGot = true;
            hitPoint        = hit.point;
            vertDisplace    = hit.distance;

            RaycastHit groundHit = new RaycastHit();

            float heightTolerance = m_Avatar.EyeRadius * m_SmoothHeightRadii;

            for (int i = 1; i <= m_SmoothFramesAhead; i += 1 + m_SmoothSkipFrames)
            {
                float t = Time.fixedDeltaTime * i;
                Vector3 vel = m_Avatar.Body.velocity;
                vel.y = 0.0f;
                ray.origin      = hitPoint + vel * t + new Vector3(0.0f, heightTolerance, 0.0f);
                ray.direction   = VectorUtils.down3;
                bool didSmoothHit = GetClosestHit(ray, heightTolerance, m_SmoothLayerMask.value, ref groundHit);
                if (didSmoothHit)
                {
                    float effect = (heightTolerance - groundHit.distance);
                    if (effect > groundHeightEffect)
                    {
                        if (groundHit.normal.y > Mathf.Cos(m_MaxSmoothSlopeAngle * Mathf.Deg2Rad))
                        {
                            groundHeightEffect = effect;
                        }
                    }
                }
            }

            ground += groundHeightEffect;
        }

        Vector3 newHitNormal = VectorUtils.up3;
        Vector3 groundVelocity = VectorUtils.zero3;
        Vector3 angularVelocity = VectorUtils.zero3;
        float   groundWeight = 1.0f;
        m_Avatar.m_Forward.SetExternalAngularVelocity(VectorUtils.zero3);
        if (didHit)
        {
            newHitNormal = hit.normal;
            groundWeight = 0.5f;

            if ( hit.rigidbody != null )
            {
                angularVelocity = hit.rigidbody.angularVelocity;
                Vector3 pos = ray.origin - hit.rigidbody.position;
                groundVelocity = Vector3.Cross(angularVelocity,pos);
                groundVelocity += hit.rigidbody.velocity;
            }
        }

        if(m_Avatar.State.Check(AvatarStateFlag.Floating))
        {
            groundVelocity += m_Avatar.WaterCurrent * groundWeight;
        }

        m_Avatar.m_Forward.SetExternalAngularVelocity(angularVelocity);

        if (vertDisplace > 0.0f)
        {
            didHit &= vertDisplace < (ground * mc_RaycastMultiplier);

            //Different behaviour if we are colliding vertically
            if (didHit)
            {
                float verticalDisplacement = ground - vertDisplace;
                avatarCorrection  = verticalDisplacement * m_EyeSpringConstant;
                avatarCorrection -= m_Avatar.Body.velocity.y * m_EyeDampingConstant;
                avatarCorrection *= Time.fixedDeltaTime;
                avatarCorrection -= (Physics.gravity.y * Time.fixedDeltaTime);

                top.y -= eyeHeightMod;

                m_AvatarOffset = eyeHeightMod;
            }
            else
            {
                top.y -= m_AvatarOffset;
            }

            // Grounded checking, we take the tolerance gained from the middle of the avatar, but we want to detect when the feet are neare the ground,
            //  so we need to add an extra range to it.
            bool isGrounded = m_Avatar.EyeRadius + m_AvatarOnGroundTolerance > vertDisplace - ground;
            if (isGrounded != m_Avatar.State.Check(AvatarStateFlag.OnGround))
            {
                // We use this to limit landing collisions during a specific amount of time, to avoid the player falling into pain area on small hops.
                if (isGrounded)
                {
                    if (m_AvatarCollider != null)
                    {
                        float flyingTime = Time.time - m_OnAirStart;
                        if (flyingTime > m_MinLandCollisionTime)
                        {
                            m_AvatarCollider.TriggerVerticalCollision();
                        }
                    }
                }
                else
                {
                    m_OnAirStart = Time.time;
                }

                m_Avatar.State.Set(AvatarStateFlag.OnGround, isGrounded);
                if (isGrounded)
                {
                    m_Avatar.State.Set(AvatarStateFlag.Flying, false);
                }
            }
        }
        else
        {
            // Something went wrong. Turn off the avatar correction force (so it doesn't randomly "bounce" the music box down again).
            top.y -= m_AvatarOffset;
            m_Avatar.State.Disable(AvatarStateFlag.OnGround);          
        }

        // Store the calculated data for later reference

        m_Avatar.State.Set(AvatarStateFlag.OverJumpable, (hit.collider != null && !hit.collider.gameObject.CompareTag("NoJump")));
        m_Avatar.State.Set(AvatarStateFlag.OverSand, (hit.collider != null && hit.collider.gameObject.layer == m_SandLayer));
        m_Avatar.GroundNormal = newHitNormal;
        m_Avatar.GroundPosition = top;
        transform.position = top;

        Vector3 finalDesiredVel = m_Avatar.DesiredVelocity + groundVelocity;
        if (m_Avatar.State.Check(AvatarStateFlag.Flying))
        {
            if (finalDesiredVel.sqrMagnitude < 0.1f)
            {
                Vector3 vel = m_Avatar.Body.velocity;
                finalDesiredVel = vel * m_FlyingVelMultiplier;
            }
        }

        Vector3 downhill = newHitNormal;
        downhill.y = 0;

        // Add extra desired velocity due to the slope.
        finalDesiredVel += currentMaxSpeed * downhill * m_SlipDownSlopeStrength;

        if (!m_Avatar.State.Check(AvatarStateFlag.Jumping | AvatarStateFlag.Flying) && collisionEyeGot && groundHeightEffect <= 0.0f)
        {
            // Check max steering angle.
            if (newHitNormal.y < Mathf.Cos(m_MaxSlopeAngle * Mathf.Deg2Rad))
            {
                downhill.Normalize();
                finalDesiredVel -= downhill * (Mathf.Min(Vector3.Dot(downhill, finalDesiredVel), 0.0f) - m_MaxSlopePenalty * currentMaxSpeed);
            }
        }


        // Calculate the correction force needed
        Vector3 moveDirection = finalDesiredVel - m_Avatar.Body.velocity;
        moveDirection.y = 0;
        if (moveDirection.magnitude > 0.001f)
        {
            float maxDist = m_MaxAcceleration * Time.fixedDeltaTime;
            if (!m_Avatar.State.Check(AvatarStateFlag.OnGround) && !m_Avatar.State.Check(AvatarStateFlag.Floating))
            {
                // In the air, we will less effecting force
                maxDist *= m_OnAirInputMultiplier;
            }

            float scale = Mathf.Min(moveDirection.magnitude, maxDist) / moveDirection.magnitude;

            moveDirection *= scale;
        }

        moveDirection *= m_AccelerationScale;

        if (!m_Avatar.State.Check(AvatarStateFlag.Jumping))
        {
            moveDirection.y = avatarCorrection;
        }

        // Scale the movement to match the player's scale.
        moveDirection.x *= m_Avatar.m_Eye.transform.lossyScale.x;
        moveDirection.z *= m_Avatar.m_Eye.transform.lossyScale.z;

        // Counteract gravity
        if (m_Avatar.m_Floatiness > 0.0f && !m_Avatar.State.Check(AvatarStateFlag.OnGround))
        {
            moveDirection += -Physics.gravity * m_Avatar.m_Floatiness * Time.fixedDeltaTime;
        }
        if (m_Avatar.State.Check(AvatarStateFlag.Charging) && m_ChargingBreakMultiplier > 0.0f)
        {
            Vector3 vel = m_Avatar.Body.velocity;
            Vector3 brake = new Vector3(-vel.x, 0.0f, -vel.z);
            brake *= m_ChargingBreakMultiplier * Time.fixedDeltaTime;
            moveDirection += brake;
        }

        // Move Player
        if(!m_Avatar.DisabledControl)
        {
            m_Avatar.Body.AddForce(moveDirection, ForceMode.VelocityChange);
        }

        // Calculate the speed to set interests properly.

        Vector3 velocity  = m_Avatar.Body.velocity - groundVelocity;
        
        Vector3 compareVel = velocity * 100;
        VectorUtils.LimitLength(ref compareVel, 1.0f);

        m_Avatar.GroundSpeed = VectorUtils.ProjectOntoPlane(velocity, VectorUtils.up3).magnitude * Vector3.Dot(compareVel, m_Avatar.m_Forward.Value);
        bool jumping = m_Avatar.State.Check(AvatarStateFlag.Jumping);
        m_BubbleFriction.Value = jumping ? 0.0f : Mathf.Abs(m_Avatar.GroundSpeed);
    }

}
