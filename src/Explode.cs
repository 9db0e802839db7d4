/*
 * Charge that scales a child Scaler's desired bubble density with charge while held, and on a
 * successful release explodes bubbles at the child AttractorSet's position with strength scaled by
 * the charge reached.
 */
using Discord;
using UnityEngine;

public class Explode : Charge {

    public float m_MaxStrength = 10;
    public float m_BubbleDensityNoCharge = 0.1f;
    public float m_BubbleDensityFullCharge = 5f;

    public override void UpdateAbility(bool triggered)
    {
        base.UpdateAbility(triggered);

        if (IsCharging)
        {
            Scaler scaler = GetComponentInChildren<Scaler>();
            if (scaler != null)
            {
                // Linear in charge: a ratio of 0.5 with defaults gives 0.5 × (5 − 0.1) + 0.1 =
                // 2.55.
                float density = ChargeRatio * (m_BubbleDensityFullCharge - m_BubbleDensityNoCharge) + m_BubbleDensityNoCharge;
                scaler.m_DesiredBubbleDensity = density;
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
            AttractorSet set = GetComponentInChildren<AttractorSet>();
            if (set != null)
            {
                // With m_MaxStrength 10, a release at ratio 0.5 explodes with strength 5.
                BubbleManager.Explode(set.transform.position, m_MaxStrength * chargeRatio);
            }
        }

        return released;
    }
}
