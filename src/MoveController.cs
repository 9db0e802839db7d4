/*
 * Moves a player's avatar by steering its rigidbody with velocity changes. Update maps stick input
 * through the player's view into a flat desired velocity, sets focus and facing, and works out an
 * acceleration scale that FixedUpdate applies later. FixedUpdate sphere-casts down for ground,
 * probes ahead along horizontal velocity to ride up rising terrain, and drives height with a
 * spring-damper. It then blends platform motion, water current and slope rules into a goal
 * velocity, caps the change per step, sets the avatar's ground flags, and pushes the body unless
 * control is disabled.
 */
using UnityEngine;
using System;
using Discord;

public class MoveController : PlayerSpecificMonoBehaviour
{
	private InputMap m_Input = null;
	private InputAxis2D m_MoveInput;

	public float m_MaxAcceleration = 4.0f;
	public float m_MaxVelocity = 4.0f;
    public float m_MinRaycastHeight = 1.5f;
    public float m_EyeSpringConstant = 40.0f;
    public float m_EyeDampingConstant = 20.0f;
    public float m_BaseFocusRadius = 1.0f;
    public float m_OnAirInputMultiplier = 0.5f;
    public float m_ChargingBreakMultiplier = 10.0f;
    /// <summary>
    /// Evaluated at the bubble count: 1 at zero bubbles, falling to 0 at five. It sets how strongly
    /// the avatar brakes when there is no input.
    /// </summary>
    public AnimationCurve m_StopOnNullInput = new AnimationCurve(
        new Keyframe(0, 1), new Keyframe(5, 0));

    /// <summary>
    /// Set at the end of each physics step to the ground speed, or to zero while jumping.
    /// </summary>
    private GameFloatValue m_BubbleFriction = new GameFloatValue();

    public float m_SlipDownSlopeStrength = 0.1f;
    public float m_MaxSlopeAngle = 60.0f;
    public float m_MaxSlopePenalty = 0.1f;

    public int m_SmoothSkipFrames = 1;
    public int m_SmoothFramesAhead = 10;
    public float m_SmoothHeightRadii = 2.1f;

    public float m_MaxSmoothSlopeAngle = 60.0f;

    public float m_MinLandCollisionTime = 0.2f;

    private GameView m_View;
    private Avatar m_Avatar;
    private Scaler m_Scaler;
    /// <summary>
    /// Time the avatar last left the ground; used to measure air time on landing.
    /// </summary>
    private float m_OnAirStart;
    private AvatarEyeCollider m_AvatarCollider;
    private float m_FlyingVelMultiplier = 1.0f;
    private float m_AccelerationScale = 1.0f;

    /// <summary>
    /// Eye height from the last step with a valid ground hit. It is reused to place the ground
    /// position when no hit is accepted.
    /// </summary>
    public float m_AvatarOffset;
    private float m_AvatarOnGroundTolerance = 0.2f;

    private GameEvent m_SnakeStarted = new GameEvent();

    LayerMask m_LayerMask;
    LayerMask m_SmoothLayerMask;

    int m_SandLayer = -1;
    /// <summary>
    /// Lengthens both the downward cast and the accepted hit distance by 10 percent.
    /// </summary>
    const float mc_RaycastMultiplier = 1.1f;

    public bool m_Debug = false;

    /// <summary>
    /// Shared buffer for downward sphere casts; the non-allocating cast fills at most 64 entries.
    /// </summary>
    private RaycastHit[] m_SphereCastHits = new RaycastHit[m_MaxSphereCastHits];
    private const int m_MaxSphereCastHits = 64;

    void OnEnable()
    {
        if (BootLoader.Booted)
        {
            m_SnakeStarted.Signal();
        }
    }

	void Start()
	{
        if (BootLoader.Booted)
        {
            ConnectReference(ref m_Input);

            m_MoveInput = m_Input.GetInput<InputAxis2D>("Move");
            
            // The view is looked up only for a non-negative player ID.
            int PlayerID = this.PlayerID;
            if (PlayerID >= 0)
            {
                m_View = Singleton<GameViewManager>.Instance.GetFirstPlayerView(PlayerID);
            }

            m_SandLayer = LayerMask.NameToLayer("Sand");
            // One bit per named layer. The look-ahead mask keeps only terrain and sand, so objects
            // and opponents never raise the ride height.
            m_LayerMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << m_SandLayer) | (1 << LayerMask.NameToLayer("Objects")) | (1 << LayerMask.NameToLayer("Opponents")) | (1 << LayerMask.NameToLayer("Plant")) | (1 << LayerMask.NameToLayer("PlayerOnly"));
            m_SmoothLayerMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << m_SandLayer);

            m_Avatar = base.GetComponentInParent<Avatar>();
            m_Scaler = base.GetComponent<Scaler>();
            m_AvatarCollider = BranchRootMarker.GetComponentFromBranchRoot<AvatarEyeCollider>(transform, false);

            transform.position = m_Avatar.Body.worldCenterOfMass;
        }
	}
	
	void Update()
	{
        // Runs before the pause check, so interests are drawn even while paused.
        AIInterest.DrawAllInterests();

        if (PauseManager.IsGamePaused)
        {
            return;
        }

        m_Avatar.Focus.m_primary = true;
        float maxVelocity = m_MaxVelocity;

        if (m_Avatar.ActiveAttractors)
        {
            m_Avatar.Focus.m_radius = m_Avatar.ActiveAttractors.GetCurrentFocusRadius();
            maxVelocity = m_Avatar.ActiveAttractors.GetCurrentMaxSpeed();
        }
        else
        {
            m_Avatar.Focus.m_radius = m_BaseFocusRadius;
        }
		
		Vector2 move = (Vector2)m_MoveInput;

        if (m_Debug)
        {
            move = VectorUtils.up2;
        }

		Vector3 moveXZ = m_View.MapInputIntoXZViewFlat(move, VectorUtils.up3);
        // Capping the length at 1 keeps diagonal input from exceeding max speed.
        VectorUtils.LimitLength(ref moveXZ, 1.0f);

		m_Avatar.DesiredVelocity = moveXZ * maxVelocity;

        // Small inputs call SetTarget with no direction, so stick noise does not turn the avatar.
        if (moveXZ.magnitude > 0.1f)
        {
		    m_Avatar.m_Forward.SetTarget(moveXZ.normalized);
        }
        else
        {
            m_Avatar.m_Forward.SetTarget();
        }

        m_Avatar.Focus.m_forward = m_Avatar.m_Forward.Value;

        float stopValue = 0.0f;

        Scaler scaler = GetComponent<Scaler>();
        if (scaler)
        {
            stopValue = Mathf.Clamp01(m_StopOnNullInput.Evaluate(scaler.m_BubbleCount));
        }

        float inputMagnitude = move.magnitude;

        // At zero bubbles, stopValue is 1, so with no input the scale is 0 and the avatar coasts;
        // input of 0.3 gives 0.3. From five bubbles, stopValue is 0 and the scale is 1, so the
        // avatar brakes toward its zero desired velocity.
        m_AccelerationScale = Mathf.Clamp01((1.0f - stopValue) + inputMagnitude);
	}

    int CurrentBubbles()
    {
        return (m_Scaler != null) ? m_Scaler.m_BubbleCount : 0;
    }

    bool GetClosestSphereHit(Ray ray, float maxDistance, int layerMask, ref RaycastHit result)
    {
        // The sphere is 0.9 of the eye radius. Adding the radius back makes the distance reach
        // from the ray origin to the bottom of the sphere. With radius 0.45 and a cast distance of
        // 1.0, the point is 1.45 straight below the origin. Hits on the avatar's own body are
        // skipped.
        float radius = m_Avatar.EyeRadius * 0.9f;
        int count = Physics.SphereCastNonAlloc(ray, radius, m_SphereCastHits, maxDistance, layerMask, QueryTriggerInteraction.Ignore);

        float bestDist = System.Single.MaxValue;
        int bestIndex = -1;
        for (int i = 0; i < count; ++i)
        {
            RaycastHit hit = m_SphereCastHits[i];
            if (hit.collider.gameObject != m_Avatar.Body.gameObject && hit.distance < bestDist)
            {
                bestDist = hit.distance;
                bestIndex = i;
            }
        }
        if (bestIndex >= 0)
        {
            result = m_SphereCastHits[bestIndex];
            result.distance += radius;
            result.point = ray.GetPoint(result.distance);
            return true;
        }
        return false;
    }

    bool GetClosestHit(Ray ray, float maxDistance, LayerMask layerMask, ref RaycastHit result)
    {
        int count;
        // Same nearest-hit search as the sphere version, but along a thin ray with no radius
        // correction.
        RaycastHit[] hits = PhysicsUtils.RaycastAllNonAlloc(ray, maxDistance, layerMask, QueryTriggerInteraction.Ignore, out count);
        float bestDist = System.Single.MaxValue;
        int bestIndex = -1;
        for (int i = 0; i < count; ++i)
        {
            RaycastHit hit = hits[i];
            if (hit.collider.gameObject != m_Avatar.Body.gameObject && hit.distance < bestDist)
            {
                bestDist = hit.distance;
                bestIndex = i;
            }
        }
        if (bestIndex >= 0)
        {
            result = hits[bestIndex];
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

		float HeightDelta = 0;
		float eyeHeight = 0;
		float maxVelocity = m_MaxVelocity;

        if (m_Avatar.ActiveAttractors)
        {
			eyeHeight = m_Avatar.ActiveAttractors.GetCurrentEyeHeight();
            maxVelocity = m_Avatar.ActiveAttractors.GetCurrentMaxSpeed();
        }

        Vector3 currentBodyCenter = m_Avatar.Body.worldCenterOfMass; 

        // While hanging, the avatar is treated as airborne at its body center, and no movement
        // force is applied this step.
        if (m_Avatar.State.Check(AvatarStateFlag.Hanging))
        {
            // The surfaces normal, directly upwards.
            m_Avatar.GroundNormal = VectorUtils.up3;
            m_Avatar.GroundPosition = currentBodyCenter;

            transform.position = currentBodyCenter;

            // The avatar is in the air.
            m_Avatar.State.Disable(AvatarStateFlag.OnGround);
            m_Avatar.State.Disable(AvatarStateFlag.OverJumpable);
            m_Avatar.State.Disable(AvatarStateFlag.OverSand);

            return;
        }

        Ray ray = new Ray();
        RaycastHit hit = new RaycastHit();

		float eyeScale = m_Avatar.EyeScale.y;

        // An eye height of 1 gives 1.1, but the minimum raises it to 1.5.
        float RaycastDistance = Mathf.Max(eyeHeight * mc_RaycastMultiplier, m_MinRaycastHeight);

		ray.origin = m_Avatar.Body.worldCenterOfMass;
		ray.direction = VectorUtils.down3;

		float ToFloorDistance = eyeHeight;
		float distToGround = 0;
		bool didHit = false;
        Vector3 groundPointAtCurrentPosition = currentBodyCenter;

        bool didHitBall = GetClosestSphereHit(ray, RaycastDistance, m_LayerMask.value, ref hit);
        float maxRiseAhead = 0;

        if (didHitBall)
        {
            didHit = true;
            groundPointAtCurrentPosition = hit.point;
            distToGround = hit.distance;

			RaycastHit hitAhead = new RaycastHit();
            // With skip 1 and 10 frames ahead, probes run at steps 1, 3, 5, 7 and 9. Each probe
            // casts down from a point one probe radius above where the ground point would be after
            // that many steps at the current horizontal velocity.
            for (int i = 1; i <= m_SmoothFramesAhead; i += (1 + m_SmoothSkipFrames))
            {
                float time = Time.fixedDeltaTime * i;
                Vector3 velocity = m_Avatar.Body.velocity;
                velocity.y = 0;
                float radius = m_Avatar.EyeRadius * m_SmoothHeightRadii;

				ray.origin = groundPointAtCurrentPosition + velocity * time + new Vector3(0, radius, 0);
				ray.direction = VectorUtils.down3;

				if (GetClosestHit(ray, radius, m_SmoothLayerMask, ref hitAhead))
				{
					// Rise is the probe radius minus the hit distance: radius 1 with a hit at 0.7
					// gives 0.3. Only surfaces flatter than m_MaxSmoothSlopeAngle count; at 60
					// degrees, normal.y must exceed 0.5.
					float testDelta = radius - hitAhead.distance;
					if (testDelta > maxRiseAhead)
					{
                        if (hitAhead.normal.y > Mathf.Cos(m_MaxSmoothSlopeAngle * Mathf.Deg2Rad))
                        {
						    maxRiseAhead = testDelta;
                        }
					}
				}
            }

            // The largest rise ahead lifts the target ride height, so the spring starts climbing
            // before the slope arrives.
            ToFloorDistance += maxRiseAhead;
        }

		Vector3 groundNormal = VectorUtils.up3;
        Vector3 rbVelocity = VectorUtils.zero3;
        Vector3 angularVelocity = VectorUtils.zero3;
		float groundWeight = 1.0f;
        m_Avatar.m_Forward.SetExternalAngularVelocity(VectorUtils.zero3);

		if (didHitBall)
		{
			groundNormal = hit.normal;
			// When standing on something, water current below is applied at half strength.
			groundWeight = 0.5f;

            if (hit.rigidbody != null)
            {
                angularVelocity = hit.rigidbody.angularVelocity;
                Vector3 delta = ray.origin - hit.rigidbody.position;

                // Velocity of the supporting body at the contact: angular velocity crossed with
                // the offset, plus linear velocity. It is added to the goal so the avatar rides
                // moving platforms.
                rbVelocity = Vector3.Cross(angularVelocity, delta);
                rbVelocity += hit.rigidbody.velocity;
            }
		}

        if (m_Avatar.State.Check(AvatarStateFlag.Floating))
        {
            rbVelocity += m_Avatar.WaterCurrent * groundWeight;
        }
        // Facing also turns with a spinning support.
        m_Avatar.m_Forward.SetExternalAngularVelocity(angularVelocity);

        // This was causing some member to perform a division by 0 somewhere down the pipeline
        if (distToGround > 0.0f)
        {
            // A hit counts only within 1.1 times the target floor distance.
            didHit = didHit && distToGround < ToFloorDistance * mc_RaycastMultiplier;

            if (didHit)
            {
                float distToGoal = ToFloorDistance - distToGround;

                HeightDelta = distToGoal * m_EyeSpringConstant;
                // Spring-damper. With a target of 1, a hit at 0.9, spring 40 and zero vertical
                // speed, the pull is 4. At a 0.02 s step that becomes 0.08, and gravity
                // compensation of 9.81 × 0.02 brings it to about 0.276 of upward velocity change.
                HeightDelta -= m_Avatar.Body.velocity.y * m_EyeDampingConstant;

                HeightDelta *= Time.fixedDeltaTime;

                HeightDelta -= Physics.gravity.y * Time.fixedDeltaTime;

                // The ground position sits one eye height below the body center, and that offset
                // is kept for steps without a hit.
                currentBodyCenter.y -= eyeHeight;

                m_AvatarOffset = eyeHeight;
            }
            else
            {
                currentBodyCenter.y -= m_AvatarOffset;
            }

            // On ground when the gap beyond the target height is less than the eye radius plus 0.2
            // of the eye scale.
            bool onGroundNow = m_Avatar.EyeRadius + m_AvatarOnGroundTolerance * eyeScale > distToGround - ToFloorDistance;

            if (onGroundNow != m_Avatar.State.Check(AvatarStateFlag.OnGround))
            {
                if (onGroundNow)
                {
                    if (m_AvatarCollider != null)
                    {
                        float airTime = Time.time - m_OnAirStart;

                        // A landing reports a vertical collision only after more than
                        // m_MinLandCollisionTime in the air, so brief hops stay silent.
                        if (airTime > m_MinLandCollisionTime) 
                        {
                            m_AvatarCollider.TriggerVerticalCollision();
                        }
                    }
                }
                else
                {
                    m_OnAirStart = Time.time;
                }
                m_Avatar.State.Set(AvatarStateFlag.OnGround, onGroundNow);
                if (onGroundNow)
                {
                    m_Avatar.State.Set(AvatarStateFlag.Flying, false);    
                }
            }
        }
        else
        {
            // No hit gives distance 0, which always counts as off ground.
            currentBodyCenter.y -= m_AvatarOffset;

            m_Avatar.State.Disable(AvatarStateFlag.OnGround);
        }

        // With no hit, the collider is null, so both flags clear.
        m_Avatar.State.Set(AvatarStateFlag.OverJumpable, (hit.collider != null && !hit.collider.gameObject.CompareTag("NoJump")));
        m_Avatar.State.Set(AvatarStateFlag.OverSand, (hit.collider != null && hit.collider.gameObject.layer == m_SandLayer));

        // The surfaces normal
        m_Avatar.GroundNormal = groundNormal;
        m_Avatar.GroundPosition = currentBodyCenter;

		transform.position = currentBodyCenter;

		Vector3 goalVelocity = m_Avatar.DesiredVelocity + rbVelocity;

        if(m_Avatar.State.Check(AvatarStateFlag.Flying) && goalVelocity.sqrMagnitude < 0.1f)
        {
            Vector3 originalVelocity = m_Avatar.Body.velocity;

            // When flying with almost no goal, the avatar keeps its current velocity times
            // m_FlyingVelMultiplier instead of being braked.
            goalVelocity = originalVelocity * m_FlyingVelMultiplier;
        }

        Vector3 downhill = groundNormal;
        downhill.y = 0;

        // The horizontal part of the ground normal points downhill, so steeper ground adds more
        // slide.
        goalVelocity += maxVelocity * downhill * m_SlipDownSlopeStrength;

        if (m_Avatar.State.Check(AvatarStateFlag.OnGround) && didHitBall && maxRiseAhead <= 0 && groundNormal.y < Mathf.Cos(m_MaxSlopeAngle * Mathf.Deg2Rad))
        {
            downhill.Normalize();

            // On slopes steeper than m_MaxSlopeAngle, the uphill part of the goal is removed and a
            // downhill push is added. With an uphill dot of -2, penalty 0.1 and max speed 4, the
            // factor is -2.4: the goal loses 2 uphill and gains 0.4 downhill.
            goalVelocity -= downhill * (Mathf.Min(Vector3.Dot(downhill, goalVelocity), 0) - m_MaxSlopePenalty * maxVelocity);
        }

        Vector3 goalAdjustment = goalVelocity - m_Avatar.Body.velocity;
        // Only horizontal change is capped here; vertical comes from the spring.
        goalAdjustment.y = 0;

        if (goalAdjustment.magnitude > 0.001f)
        {
            float speedLimit = m_MaxAcceleration * Time.fixedDeltaTime;
            if (!m_Avatar.State.Check(AvatarStateFlag.OnGround))
            {
                if (!m_Avatar.State.Check(AvatarStateFlag.Floating))
                {
                    // Max acceleration 4 over a 0.02 s step allows 0.08 of change per step. In the
                    // air and not floating, the default multiplier halves that.
                    speedLimit *= m_OnAirInputMultiplier;
                }
            }
            float scale = Mathf.Min(goalAdjustment.magnitude, speedLimit) / goalAdjustment.magnitude;
            goalAdjustment *= scale;
        }

        // Applies the scale computed in Update from bubble count and input.
        goalAdjustment *= m_AccelerationScale;

		if (m_Avatar.State.Check(AvatarStateFlag.Jumping) == false)
		{
			// While jumping, the vertical change stays 0, so the spring does not fight the jump.
			goalAdjustment.y = HeightDelta;
		}

        goalAdjustment.x *= m_Avatar.m_Eye.transform.lossyScale.x;
        // Horizontal change grows with the eye's world scale.
        goalAdjustment.z *= m_Avatar.m_Eye.transform.lossyScale.z;

        if (m_Avatar.m_Floatiness > 0 && m_Avatar.State.Check(AvatarStateFlag.OnGround) == false)
        {
            // When airborne, floatiness cancels that fraction of gravity.
            goalAdjustment += -Physics.gravity * m_Avatar.m_Floatiness * Time.fixedDeltaTime;
        }

        if (m_Avatar.State.Check(AvatarStateFlag.Charging))
        {
            if (m_ChargingBreakMultiplier > 0.0f)
            {
                Vector3 velocity = m_Avatar.Body.velocity;
                Vector3 compVec = new Vector3(-velocity.x, 0f, -velocity.z);
                // With multiplier 10 and a 0.02 s step, this removes 20 percent of horizontal
                // velocity per step while charging.
                compVec *= m_ChargingBreakMultiplier * Time.fixedDeltaTime;
                goalAdjustment += compVec;
            }
        }

        // With control disabled, state and flags still update, but no push is applied.
        if (!m_Avatar.DisabledControl)
        {
            m_Avatar.Body.AddForce((goalAdjustment), ForceMode.VelocityChange);
        }

        // Ground speed is horizontal speed measured relative to the supporting body and current.
        m_Avatar.GroundSpeed = VectorUtils.ProjectOntoPlane(m_Avatar.Body.velocity - rbVelocity, VectorUtils.up3).magnitude;
        
        bool jumping = m_Avatar.State.Check(AvatarStateFlag.Jumping);
        m_BubbleFriction.Value = jumping ? 0.0f : m_Avatar.GroundSpeed;
    }
}
