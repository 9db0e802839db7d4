/*
 * Charge that boosts the avatar after a successful release. With m_RushAttractorSet it pushes that
 * set onto this object's TransformDefinition; without it, it scales the active attractors' speed
 * by charge. m_Timer holds ability length plus cooldown and counts down each update; the boost
 * ends once the timer falls below m_Cooldown, so only the cooldown part remains.
 */
using Discord;
using UnityEngine;

public class Rush : Charge {
    private float m_Timer;

    // keeps track of whether the rush is currently active or not
    private bool m_CurrentlyActive;

    public GameObject m_RushAttractorSet;

    public float m_MinStrength = 2.0f;
    public float m_MaxStrength = 2.0f;
    public float m_MinAbilityLength = 2.0f;
    public float m_MaxAbilityLength = 2.0f;


    private void OnDisable()
    {
        base.OnDisable();
        // Undoes the boost only if one is running, so an unpushed set is not popped.
        if (m_CurrentlyActive)
        {
            DisableRush();
            m_Timer = 0f;
        }
    }
    public override void UpdateAbility(bool triggered)
    {
        base.UpdateAbility(triggered);

        if (m_Timer > 0)
        {
            m_Timer -= Time.deltaTime;

            // With length 2 and cooldown 1 the timer starts at 3, so the boost lasts about 2
            // seconds until the timer drops under 1.
            if (m_CurrentlyActive && m_Timer < m_Cooldown)
            {
                DisableRush();
            }
        }
    }

    protected override bool ChargeRelease()
    {
        // Read before the base release, because the release resets the charge.
        float chargeRatio = ChargeRatio;
        bool released = base.ChargeRelease();
        if (released)
        {
            EnableRush(chargeRatio);
        }
        return released;
    }

    protected override bool StartCharging()
    {
        // Ends a running boost before a new charge, so the set is not pushed twice.
        DisableRush();
        return base.StartCharging();
    }

    private void EnableRush(float chargeRatio)
    {
        //enable overrides on the avatar
        if (m_RushAttractorSet)
        {
            TransformDefinition xfm = GetComponent<TransformDefinition>();
            if (!xfm)
            {
                return;
            }

            if (!xfm.PushAttractorSet(m_RushAttractorSet))
            {
                // A failed push leaves the rush inactive with no timer set.
                return;
            }
        }
        else if (m_Avatar.ActiveAttractors != null)
        {
            
            // With the default min and max both 2, the scale is 2 at any charge.
            float currentStrength = Mathf.Lerp(m_MinStrength, m_MaxStrength, chargeRatio);
            
            m_Avatar.ActiveAttractors.SetOverrideSpeedScale(currentStrength);
        }

        //set the timer to the length of the ability
        float currentAbilityLength = Mathf.Lerp(m_MinAbilityLength, m_MaxAbilityLength, chargeRatio);
        m_Timer = currentAbilityLength + m_Cooldown;
        m_CurrentlyActive = true;
    }
    private void DisableRush()
    {
        if (m_RushAttractorSet)
        {
            TransformDefinition xfm = GetComponent<TransformDefinition>();
            if (xfm)
            {
                xfm.PopAttractorSet(m_RushAttractorSet);
            }
        }
        else if (m_Avatar.ActiveAttractors != null)
        {
            m_Avatar.ActiveAttractors.SetOverrideSpeedScale(1.0f);
        }

        m_CurrentlyActive = false;
    }
}
