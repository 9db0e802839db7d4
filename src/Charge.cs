using Discord;
using UnityEngine;

/// <summary>
/// Metaclass for one-shot timed abilities. Assumed to be attached to a child game object
/// of a player avatar.
/// </summary>
public class Charge : AbilityBase
{

    // cooldown run time
    private float m_CooldownTimer;

    // Progress in wind up from 0.0 to 1.0. When this is above zero, the ability is charging.
    private float m_ChargeRatio;

    // whether the charge abilities changes the target avatar to an attractor set
    public bool m_ChangeToSet = true;

    // avatar attractor set to change to when charging
    public GameObject m_ChargingSet;

    // wind up speed
    public float m_WindUpSpeed = 4.0f;

    // wind down speed
    public float m_WindDownSpeed = 4.0f;

    // cooldown timer
    public float m_Cooldown;

    // this is used to make sure that charge is done on the right transforms
    private TransformDefinition m_ChargedTransform;

    // records time charging
    protected float m_TimeStartCharging;
    public bool TimeCharging
    {
        get { return m_TimeStartCharging > 0; }
    }

    /// <summary>
    /// Cancelling before unregistering pops any pushed attractor set; the cooldown resets so
    /// re-enabling can fire at once.
    /// </summary>
    protected new void OnDisable()
    {
        ChargeCancel();
        base.OnDisable();
        m_CooldownTimer = 0;
    }
    
    void OnEnable()
    {
        base.OnEnable();
    }

    public virtual void UpdateAudio()
    {
    }

    //update method that updates the states of the charge classes, and starts and stops the charging
    public override void UpdateAbility(bool triggered)
    {
        

        // A charge is cancelled when the avatar switches transforms, since the attractor set was
        // pushed on the old one.
        if (m_ChargedTransform != null && m_Avatar.ActiveTransform != m_ChargedTransform)
        {
            ChargeCancel();
        }

        // While cooling down, input is ignored and the charge does not wind down either.
        if (m_CooldownTimer > 0)
        {

            m_CooldownTimer -= Time.deltaTime;
        }
        else if (triggered)
        {
           
            if (m_ChargeRatio == 0)
            {
                if (StartCharging())
                {
                    // A tiny nonzero ratio marks the charge as started so the next frame winds up
                    // instead of restarting.
                    m_ChargeRatio = 0.001f;
                }
            }
            else
            {
                m_ChargeRatio = Mathf.Clamp01(m_ChargeRatio + Time.deltaTime * m_WindUpSpeed);
            }

            UpdateAudio();
        }
        // Letting go releases the charge while the ratio still holds the charge reached; a release
        // that fails winds down instead.
        else if (m_ChargeRatio > 0 && !ChargeRelease())
        {
            m_ChargeRatio = Mathf.Clamp01(m_ChargeRatio - Time.deltaTime * m_WindDownSpeed);

            if (m_ChargeRatio == 0)
            {
                // If stopping fails the ratio is bumped back above zero so a stop is retried next
                // frame.
                if (!StopCharging())
                {
                    m_ChargeRatio = 0.001f;
                }
            }
        }
    }
    protected virtual bool StartCharging()
    {
        if (m_ChangeToSet && m_ChargingSet != null)
        {
            TransformDefinition xfm = m_Avatar.ActiveTransform;
            if (xfm != null)
            {
                if (!xfm.PushAttractorSet(m_ChargingSet))
                {
                    return false;
                }

                m_ChargedTransform = xfm;
            }
            else
            {
                return false;
            }
        }
        else
        {
            TransformDefinition xfm = m_Avatar.ActiveTransform;
            if (xfm != null)
            {
                m_ChargedTransform = xfm;
            }
            else
            {
                return false;
            }
        }

        m_Avatar.State.Enable(AvatarStateFlag.Charging);
        m_TimeStartCharging = Time.time;

        // Cooldown starts at charge start, not release, so it runs down before the next charge can
        // begin.
        m_CooldownTimer = m_Cooldown;
        m_ChargeRatio = 0;

        if (DNA.Exists)
        {
            // The event carries the concrete type name, so logs distinguish each ability.
            string message = "{\"name\":\"" + this.GetType().Name + "\"}";
            DNA.Instance.SendCustomEvent("use_ability", message);
        }
        
        return true;
    }
    public virtual bool StopCharging()
    {
        if (m_ChargingSet != null && m_ChargedTransform != null)
        {
            // A failed pop only blocks stopping when the set was actually pushed.
            if (!m_ChargedTransform.PopAttractorSet(m_ChargingSet) && m_ChangeToSet)
            {
                return false;
            }
        }

        if (m_Avatar != null)
        {
            m_Avatar.State.Disable(AvatarStateFlag.Charging);
        }

        m_TimeStartCharging = 0f;

        m_ChargeRatio = 0;
        m_ChargedTransform = null;

        return true;
    }
    protected virtual bool ChargeRelease()
    {
        return StopCharging();
    }
    protected virtual void ChargeCancel()
    {
        StopCharging();
    }

    public float ChargeRatio
    {
        get { return m_ChargeRatio; }
    }
    public bool IsCharging
    {
        get { return ChargeRatio > 0; }
    }
}
