using Discord;
using UnityEngine;

public class Jump : AbilityBase
{
    // boolean to determine whether a jump was triggered in the last frame or not
    private bool m_Triggered;

    // boolean to determine whether a jump is currently active or not
    private bool m_Active;

    // remaining duration of the current jump cooldown
    private float m_CooldownTimer;
    private float m_ActiveTime;
    private float m_AirTime;

    private SnakeJumpAnimator m_JumpAnimator;

    // initial jump strength
    public float m_InitialStrength = 10.0f;

    // maximum jump strength based on holding the jump button
    public float m_HoldStrength = 10.0f;

    // time between jumps
    public float m_Cooldown = 5.0f;

    // air time
    public float m_AllowedAirTime = 0.1f;

    public float m_LiquidsJumpScale = 0.7f;

    public float m_PostJumpAirTime = 0.4f;
    private float m_DynamicAirTimeGrace = .1f;

    public ForceMode m_ForceMode = ForceMode.VelocityChange;

    // curve of jumping forces applied over time
    public AnimationCurve m_ForceCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 0.0f));

    // curve of jump strength multipliers based on the normal slope angle
    [Tooltip("Curve between zero (no jump) and one (full jump) for slope angle between 0 (flat) and 90 degrees (cliff face).")]
    public AnimationCurve m_SlopeDropoff = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(20.0f, 1.0f), new Keyframe(90.0f, 0.0f), new Keyframe(60.0f, 0.25f, -0.02f, -0.02f));

    [Tooltip("If this is true, the slope dropoff will also blend the jump direction towards the normal of the surface.")]
    public bool m_JumpAwayFromSteepSlopes = true;

    // current jump multipliers are stored here so updating is interrupted by jump
    private float m_CurrentJumpStrengthModifier = 1.0f;
    private Vector3 m_CurrentJumpDirection = VectorUtils.up3;

    
    private GameEvent m_OnJump = new GameEvent();

    void OnEnable()
	{
        
		base.OnEnable();
        m_AirTime = m_AllowedAirTime;
        m_JumpAnimator = GetComponent<SnakeJumpAnimator>();

        m_DynamicAirTimeGrace = m_AllowedAirTime;
	}
    void OnDisable()
    {
        base.OnDisable();
        m_CooldownTimer = 0f;
    }

    /// <summary>
    /// Computes the jump strength and direction based on the current context of the avatar.
    /// </summary>
    /// <param name="strength">A float value indicating the magnitude of the jump forces</param>
    /// <param name="direction">A vector indicating the direction of the jump forces.</param>
    void CalculateJumpStrengthAndDirection(ref float strength, ref Vector3 direction)
    {
        // A jump needs either ground contact or being within the air-time grace, or floating.
        if ((m_Avatar.State.Check(AvatarStateFlag.OverJumpable)
            || m_AirTime < m_AllowedAirTime || m_Avatar.State.Check(AvatarStateFlag.Floating))
            && (m_Avatar.State.Check(AvatarStateFlag.OnGround) || m_AirTime < m_AllowedAirTime || m_Avatar.State.Check(AvatarStateFlag.Floating)))
        {
            float typeModifier = 1.0f;
            Vector3 slopeNormal = m_Avatar.GroundNormal;
            if(m_Avatar.State.Check(AvatarStateFlag.Floating))
            {
                slopeNormal = VectorUtils.up3;
                typeModifier = m_LiquidsJumpScale;
            }


            // The clamp keeps Acos defined if the normal's y drifts past ±1; a flat surface gives
            // 0 degrees.
            float slopeAngle = Mathf.Acos(Mathf.Clamp(slopeNormal.y, -1f, 1f)) * Mathf.Rad2Deg;
            strength = typeModifier * Mathf.Clamp01(m_SlopeDropoff.Evaluate(slopeAngle));

            if (m_JumpAwayFromSteepSlopes)
            {
                // Weaker jumps on steep slopes are angled more along the surface normal, away from
                // the slope.
                direction = Vector3.Slerp(slopeNormal, VectorUtils.up3, strength);
            }
            else
            {
                direction = VectorUtils.up3;
            }
        }
        else
        {
            strength = 0;
            direction = VectorUtils.zero3;
        }
    }



   

    void OnJumpEnter()
    {
        // After jumping the grace widens to the post-jump window until the avatar touches ground
        // again.
        m_DynamicAirTimeGrace = m_PostJumpAirTime;
        m_OnJump.Signal();
        m_CooldownTimer = m_Cooldown;
        m_ActiveTime = 0;
        m_Active = true;
        EventManager.Invoke("Jump", m_Avatar.gameObject);

        m_Avatar.State.Enable(AvatarStateFlag.Jumping);

        Rigidbody body = m_Avatar.Body;
        
        //Messages
        SendMessage("CreatePulse", body.position, SendMessageOptions.DontRequireReceiver);

        if (m_JumpAnimator)
        {
            m_JumpAnimator.TriggerStretch(m_Avatar.GroundPosition);
        }

        // Cancelling downward speed first makes the jump height independent of falling speed.
        if (body.velocity.y < 0)
        {
            body.AddForce(0, -body.velocity.y, 0, ForceMode.VelocityChange);
        }
        body.AddForce((m_CurrentJumpDirection * m_InitialStrength * m_CurrentJumpStrengthModifier), m_ForceMode);


    }

    public override void UpdateAbility(bool triggered)
    {
        if (m_CooldownTimer > 0)
        {
            m_CooldownTimer -= Time.deltaTime;
        }
        else if (triggered && !m_Triggered)
        {
            EventManager.Invoke("JumpAttempt", m_Avatar.gameObject);

            // Air time is compared against the dynamic grace, which differs from the allowed air
            // time used in the strength check.
            if (m_AirTime < m_DynamicAirTimeGrace)
            {
                CalculateJumpStrengthAndDirection(ref m_CurrentJumpStrengthModifier, ref m_CurrentJumpDirection);

                if (m_CurrentJumpStrengthModifier > 0)
                {
                    OnJumpEnter();
                }
            }

            if (DNA.Exists)
            {
                string message = "{\"name\":\"" + this.GetType().Name + "\"}";
                DNA.Instance.SendCustomEvent("use_ability", message);
            }
        }
       

        if (m_Triggered)
        {
            // The snap plays when the button is released or the force curve has nearly run out.
            if (!triggered || m_ForceCurve.Evaluate(m_ActiveTime) < 0.01f)
            {
                if (m_JumpAnimator)
                {
                    m_JumpAnimator.TriggerSnap();
                }
            }
        }
        m_Triggered = triggered;

        // Releasing the button ends the sustained jump force immediately.
        if (!m_Triggered)
        {
            m_Avatar.State.Disable(AvatarStateFlag.Jumping);
            m_Active = false;
        }
        

       
      
    }

    private void FixedUpdate()
    {
        // Ground only counts when both on ground and over a jumpable surface.
        bool onGround = m_Avatar.State.CheckAll(AvatarStateFlag.OnGround | AvatarStateFlag.OverJumpable );
        onGround |= m_Avatar.State.Check(AvatarStateFlag.Floating); //floating check is really a jump water check

        if (onGround)
        {
            m_AirTime = 0;
            m_DynamicAirTimeGrace = m_AllowedAirTime;
        }
        else
        {
            m_AirTime += Time.fixedDeltaTime;
        }

        if (m_Active)
        {
            float dt = Time.fixedDeltaTime;
            m_ActiveTime += dt;

            Rigidbody body = m_Avatar.Body;

            // Scaled by the fixed step so the held force doesn't depend on the physics rate.
            float forceValue = (m_HoldStrength * m_ForceCurve.Evaluate(m_ActiveTime) * m_CurrentJumpStrengthModifier) * dt;

            body.AddForce(m_CurrentJumpDirection * forceValue, m_ForceMode);
        }
    }
}
