/*
 * Drives an Animator from one avatar state flag. While the avatar's state has m_State, a polling
 * coroutine sets a bool parameter named after the flag (true inside m_InfluenceRadius, false
 * outside) and a float parameter from the avatar's eye distance. OnStateChange switches this on
 * and off through SetActive. Turning it off, whether because the state changed, the component was
 * disabled or the avatar is gone, clears the bool and stops the coroutine. Parameter hashes are
 * computed on first use and reset in OnValidate.
 */
using Discord;
using System.Collections;
using UnityEngine;


public class AvatarStateAnimationResponse : AvatarStateResponse
{

    public AvatarStateFlag m_State;
    public float m_InfluenceRadius = 10.0f;
    public Animator m_Animator;

    public string m_DistanceParameter = "AttractDistance";
    public float m_DistanceParamMin = 10.0f;
    /// <summary>
    /// Defaults to 0, so with the default minimum of 10 the float falls from 10 at the object to 0
    /// at the radius edge.
    /// </summary>
    public float m_DistanceParamMax;

    bool m_IsActive;
    /// <summary>
    /// Mirrors the last bool written, so the Animator is set only when the value changes.
    /// </summary>
    bool m_AnimationState;


    int m_ParameterHash;
    int ParameterHash
    {
        get
        {
            // 0 means the hash has not been computed yet.
            if (m_ParameterHash == 0)
            {
                m_ParameterHash = Animator.StringToHash(m_State.ToString());
            }
            return m_ParameterHash;
        }
    }

    int m_DistanceHash;
    int DistanceHash
    {
        get
        {
            if (m_DistanceHash == 0)
            {
                m_DistanceHash = Animator.StringToHash(m_DistanceParameter);
            }
            return m_DistanceHash;
        }
    }

    //-----------------------------------------------------------------------------
    // Keep the hashes up to date for easier toggling of prefabs in the editor
    //-----------------------------------------------------------------------------

    void OnValidate()
    {
        m_ParameterHash = 0;
        m_DistanceHash = 0;
    }

    GameEvent m_AvatarStateStart = new GameEvent();
    GameEvent m_AvatarStateStop = new GameEvent();

    //-----------------------------------------------------------------------------
    // MB
    //-----------------------------------------------------------------------------

    void OnDisable()
    {
        // Clears the bool on disable, so the Animator is not left in the attracted state.
        SetActive(false, null);
    }

    void SetActive(bool newActive, Avatar avatar)
    {
        if (newActive != m_IsActive)
        {
            m_IsActive = newActive;

            if (!newActive)
            {
                ApplyToAnimation(false);
                StopAllCoroutines();
                m_AvatarStateStop.Signal();
            }
            else
            {
                StartCoroutine(AvatarStateAnimationResponse_Attracting(avatar));
                m_AvatarStateStart.Signal();
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Helpers
    //-----------------------------------------------------------------------------

    void ApplyToAnimation(bool newState)
    {
        if (m_Animator && m_AnimationState != newState)
        {
            m_AnimationState = newState;
            m_Animator.SetBool(ParameterHash, newState);
        }
    }

    void ApplyDistanceParameter(float normalisedDistance)
    {
        // An empty parameter name skips the float entirely, while the bool is still driven.
        if (!string.IsNullOrEmpty(m_DistanceParameter))
        {
            // Lerp in reverse direction.

            m_Animator.SetFloat(
                DistanceHash,
                Mathf.Lerp(
                    m_DistanceParamMin,
                    m_DistanceParamMax,
                           normalisedDistance));
        }
    }
    //-----------------------------------------------------------------------------
    // Coroutines
    //-----------------------------------------------------------------------------

    private IEnumerator AvatarStateAnimationResponse_Attracting(Avatar avatar)
    {
        // The loop ends when the avatar is destroyed or SetActive(false) has run; the closing
        // SetActive call then resets the Animator if still needed.
        while (avatar && m_IsActive)
        {
            float distance =
                Vector3.Distance(avatar.EyePosition, transform.position);

            if (distance < m_InfluenceRadius)
            {
                ApplyToAnimation(true);
                // A distance of 2.5 within a radius of 10 gives 0.25, which with min 10 and max 0
                // sets the float to 7.5.
                ApplyDistanceParameter(distance / m_InfluenceRadius);
            }
            else
            {
                ApplyToAnimation(false);
                ApplyDistanceParameter(1f);
            }

            yield return YieldUtils.Seconds(0.4f, 0.6f);
        }
        SetActive(false, null);
    }

    //-----------------------------------------------------------------------------
    // AvatarStateResponse
    //-----------------------------------------------------------------------------

    public override void OnStateChange(Avatar avatar)
    {
        if (m_Animator)
        {
            // Without an Animator the response stays inactive.
            SetActive(avatar.State.Check(m_State), avatar);
        }
    }

    //-----------------------------------------------------------------------------
    // Gizmos
    //-----------------------------------------------------------------------------

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, m_InfluenceRadius);
        Gizmos.DrawRay(transform.position, VectorUtils.up3);
    }
}
