/*
 * Spins one or more transforms while the avatar's state has m_State, then returns them to their
 * starting rotation. OnStateChange starts a FixedUpdate coroutine that accelerates the rotation
 * speed toward m_MaxSpeed, scaled by how close the avatar's eyes are, and decelerates once
 * attraction ends. When the speed is near zero, the coroutine winds the accumulated rotation back
 * to zero. Each applied delta is also summed into m_AccumulatedRotation, which WindDown undoes and
 * CanDisable checks. With m_OverrideTrigger set, the spin accelerates only if the ClaimableObject
 * is claimed when the coroutine starts.
 */
using Discord;
using System.Collections;
using UnityEngine;

public class AvatarStateRotationResponse : AvatarStateResponse
{
    public AvatarStateFlag m_State;
    public float m_InfluenceRadius = 10.0f;

    public Vector3 m_RotationAcceleration = VectorUtils.forward3;
    public Vector3 m_RotationDeacceleration = -VectorUtils.forward3;

    public Vector3 m_MaxSpeed = VectorUtils.forward3;

    public bool m_OverrideTrigger = false;
    public ClaimableObject m_OverrideObject;

    public float m_WindDownSpeed = 20.0f;
    /// <summary>
    /// Share of speed and acceleration kept at the edge of the radius; the share is 1 at the
    /// centre.
    /// </summary>
    public float m_MinRatio = 0.0f;

    public Transform[] m_Targets;

    Vector3 m_RotationSpeed = VectorUtils.zero3;
    /// <summary>
    /// Net rotation per axis since rest, wrapped to -180..180 degrees, so WindDown takes the short
    /// way back.
    /// </summary>
    Vector3 m_AccumulatedRotation = VectorUtils.zero3;
    float m_AttractTime = 0.0f;

    /// <summary>
    /// True while the coroutine runs, which keeps a second one from starting.
    /// </summary>
    bool m_IsActive = false;
    bool m_IsAttracting = false;

    //-----------------------------------------------------------------------------
    // GameEvents
    //-----------------------------------------------------------------------------

    GameEvent m_StateRotationStart = new GameEvent();
    GameEvent m_StateRotationStop = new GameEvent();

    //-----------------------------------------------------------------------------
    // Helpers
    //-----------------------------------------------------------------------------

    public bool WindingDown()
    {
        // Rest counts as reached once the squared length is at most 0.0001, which means within
        // 0.01 degrees.
        return m_AccumulatedRotation.sqrMagnitude > 0.0001f;
    }

    //-----------------------------------------------------------------------------
    // Interface
    //-----------------------------------------------------------------------------

    public override bool CanDisable()
    {
        // Reports false while winding down, so callers can hold off on disabling.
        return !WindingDown();
    }

    //-----------------------------------------------------------------------------
    // MB
    //-----------------------------------------------------------------------------

    void Start()
    {
        if (BootLoader.Booted)
        {
            ApplyOverrides();
        }
    }

    void ApplyOverrides()
    {
        // An unassigned ClaimableObject is looked up from the branch root; if none is found it
        // stays null, and the spin counts as unclaimed.
        if (m_OverrideTrigger && m_OverrideObject == null)
        {
            m_OverrideObject =
                BranchRootMarker.GetComponentFromBranchRoot
                <ClaimableObject>(transform, false);
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
        if (m_IsAttracting)
        {
            m_StateRotationStop.Signal();
        }
        m_IsActive = false;
        m_IsAttracting = false;
    }

    //-----------------------------------------------------------------------------
    // Helpers
    //-----------------------------------------------------------------------------

    // Pick the closest of v1 and v2 based on which is
    // closest in the direction of a.
    float Closest(float a, float v1, float v2)
    {
        // On a tie, v2 is returned.
        return Mathf.Abs(a - v1) < Mathf.Abs(a - v2) ? v1 : v2;
    }

    void Accumulate(Vector3 delta)
    {
        for (int i = 0; i < 3; ++i)
        {
            float accumulated = m_AccumulatedRotation[i] + delta[i];
            // Wraps into -180..180: 170 plus 20 gives 190, which is stored as -170.
            if (accumulated < -180f)
            {
                accumulated += 360f;
            }
            else if (accumulated > 180f)
            {
                accumulated -= 360f;
            }
            m_AccumulatedRotation[i] = accumulated;
        }
    }

    void ApplyRotation(Transform target, Vector3 delta)
    {
        // Deltas are added to the target's local Euler angles, in degrees.
        Vector3 currentRotation = target.transform.localRotation.eulerAngles;
        currentRotation = currentRotation + delta;

        target.transform.localRotation = Quaternion.Euler(currentRotation);
    }

    void ApplyRotation(Vector3 delta)
    {
        // With no targets set, this object's own transform rotates.
        if (m_Targets == null || m_Targets.Length == 0)
        {
            ApplyRotation(transform, delta);
        }
        else
        {
            int count = m_Targets.Length;
            for (int i = 0; i < count; i++)
            {
                ApplyRotation(m_Targets[i].transform, delta);
            }
        }
    }

    void AddRotation(Vector3 delta)
    {
        Accumulate(delta);
        ApplyRotation(delta);
    }

    void ApplySpeed()
    {
        // Speed is in degrees per second per axis, applied once per fixed step.
        Vector3 delta = m_RotationSpeed * Time.fixedDeltaTime;
        AddRotation(delta);
    }
    void ApplyRotation(float normalisedDistance, bool attracting)
    {
        if (attracting)
        {

            // With m_MinRatio at 0.2 and the avatar halfway out, the ratio is 0.6 of max speed and
            // acceleration.
            float distRatio =
                Mathf.Lerp(1f,
                           m_MinRatio,
                           normalisedDistance);

            Vector3 acceleration = m_RotationAcceleration * distRatio;

            // Acceleration ramps with the square root of twice the attract time, capped at 1: it
            // is at half after 0.125 s and at full after 0.5 s.
            m_RotationSpeed =
                VectorUtils.MoveTowards(m_RotationSpeed,
                                        m_MaxSpeed * distRatio,
                                        Time.fixedDeltaTime *
                                        acceleration * Mathf.Sqrt
                                        (Mathf.Clamp01(m_AttractTime * 2f)));


            m_AttractTime += Time.deltaTime;
        }
        else
        {
            // Deceleration scales with current speed plus 0.1, capped at 1, so a speed of 0.4
            // decelerates at half rate and slow spins ease out.
            m_RotationSpeed =
                VectorUtils.MoveTowards(m_RotationSpeed, VectorUtils.zero3,
                                        Time.fixedDeltaTime *
                                        m_RotationDeacceleration *
                                        Mathf.Clamp01(m_RotationSpeed.magnitude
                                                      + 0.1f));

            // Attract time drains back but stays within 0..1, so attracting again soon after
            // resumes part way up the ramp.
            m_AttractTime = Mathf.Clamp01(m_AttractTime - Time.deltaTime);
        }

        ApplySpeed();
    }

    void WindDown()
    {
        // Moves back by at most m_WindDownSpeed times the fixed step: 20 at 0.02 s gives 0.4
        // degrees per step.
        Vector3 delta = Vector3.MoveTowards
            (VectorUtils.zero3, -m_AccumulatedRotation,
             Time.fixedDeltaTime * m_WindDownSpeed);

        AddRotation(delta);
    }

    //-----------------------------------------------------------------------------
    // Coroutines
    //-----------------------------------------------------------------------------

    private IEnumerator AvatarStateRotationResponse_Attracting(Avatar avatar)
    {
        m_IsActive = true;
        // Starts true so the loop runs at least one step.
        bool spinning = true;
        // Read once, when the coroutine starts; a later claim or release does not affect this run.
        // Unclaimed, the response only winds down.
        bool isClaimed =
            !m_OverrideTrigger
            ||
            (m_OverrideObject != null && m_OverrideObject.IsClaimed);
        // The loop keeps running through deceleration and wind-down after attraction ends, and
        // exits only at rest or when the avatar is gone.
        while (avatar && ((m_IsAttracting && isClaimed) || spinning || WindingDown()))
        {
            float distance =
                Vector3.Distance(
                    avatar.EyePosition, transform.position);

            if (distance < m_InfluenceRadius)
            {
                ApplyRotation(distance / m_InfluenceRadius, m_IsAttracting && isClaimed);
            }
            else
            {
                ApplyRotation(1f, m_IsAttracting && isClaimed);
            }

            spinning = m_RotationSpeed.sqrMagnitude > 0.001f;
            // Wind-down starts only once the speed has nearly stopped.
            if (!spinning)
            {
                WindDown();
            }

            yield return YieldUtils.FixedUpdate;
        }
        m_IsActive = false;
    }

    //-----------------------------------------------------------------------------
    // AvatarStateResponse
    //-----------------------------------------------------------------------------

    public override void OnStateChange(Avatar avatar)
    {
        bool newIsAttracting = avatar.State.Check(m_State);
        if (m_IsAttracting != newIsAttracting)
        {
            m_IsAttracting = newIsAttracting;
            // A running coroutine reads m_IsAttracting on each step, so only a stopped one needs
            // to be started.
            if (newIsAttracting && !m_IsActive)
            {
                StartCoroutine(AvatarStateRotationResponse_Attracting(avatar));
            }

            if (newIsAttracting)
            {
                m_StateRotationStart.Signal();
            }
            else
            {
                m_StateRotationStop.Signal();
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Gizmos
    //-----------------------------------------------------------------------------

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, m_InfluenceRadius);
        Gizmos.DrawRay(transform.position, VectorUtils.up3);
    }
}
