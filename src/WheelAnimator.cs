using UnityEngine;
using Discord;

// has an animation built in that links position to rotation so that things appear to be rolling or walking or jumping

/// <summary>
/// Generic animation controller for things like wheels and legs
/// </summary>
public class WheelAnimator : MusicSyncMonoBehaviour
{
    public float m_WheelRad = 1.5f;

    protected float m_AnimationTime;

    private MovingFrameInfo m_ParentFrame = new MovingFrameInfo();

    protected NodeAnimator m_RootAnimator;

    protected Avatar m_Avatar;

    private float m_AirTime;
    private float m_WheelSpinRateRotsPerSec;


    public float WheelSpinRate 
    { 
        get 
        { 
            return m_WheelSpinRateRotsPerSec; 
        } 
    }

    void Start()
    {
        m_RootAnimator = GetComponentInChildren<NodeAnimator>();
        m_Avatar = GetComponentInParent<Avatar>();
    }

    private float GetAnimationBetween01(float animationTime)
    {
        // Wraps the phase into 0–1. For example, 0.9 + 0.25 gives 0.15.
        return MathUtils.CycleFence(animationTime, 0, 1);
    }

    protected void Update()
    {
        if(m_Avatar == null)
        {
            return;
        }

        float currentScale = 1.0f;
        if (m_Avatar.ActiveScaler != null)
        {
            currentScale = m_Avatar.ActiveScaler.GetScale();
        }
        
        float animationRate = 0.0f;
        if (m_Avatar != null && m_Avatar.ActiveAttractors != null)
        {
            // calculate the actual circumference of the wheel
            float wheelCircumference = m_WheelRad * MathUtils.TWO_PI;

            // calculate the number of times the wheel will turn per second based on our
            // current ground speed
            float groundSpeedWheelRotRate = m_Avatar.GroundSpeed / wheelCircumference;

            // if we're on the ground or floating, the wheel should spin at exactly this rate,
            // if we're in the air, the spin rate decays
            if (Mathf.Abs(m_Avatar.GroundSpeed) > 0.01f)
            {
                if (m_Avatar.State.Check(AvatarStateFlag.OnGround))
                {
                    m_AirTime = 0;
                    m_WheelSpinRateRotsPerSec = groundSpeedWheelRotRate;
                }
                else if (m_Avatar.State.Check(AvatarStateFlag.Floating))
                {
                    m_AirTime = 0;
                    m_WheelSpinRateRotsPerSec = groundSpeedWheelRotRate;
                }
                else
                {
                    // in the air, let the wheel spin rate decay exponentially
                    m_AirTime += Time.deltaTime;

                    // The rate halves roughly every 1.16 s in the air, since ln 2 / 0.6 ≈ 1.16.
                    m_WheelSpinRateRotsPerSec *= Mathf.Exp(Time.deltaTime * -0.6f);
                }
            }
            else
            {
                // Near-zero speed stops the wheel outright, even in mid-air.
                m_WheelSpinRateRotsPerSec = 0;
            }            

            animationRate = m_WheelSpinRateRotsPerSec;
        }

        float deltaVal = Time.deltaTime * animationRate;

        // calculate new animation time
        m_AnimationTime = GetAnimationBetween01(m_AnimationTime + deltaVal);

        ApplyAnimationTime(m_AnimationTime, animationRate, currentScale);
    }

    public void ApplyAnimationTime(float time, float timeRateOfChange, float scale)
    {
        if (m_RootAnimator)
        {
            if (m_Avatar)
            {
                m_Avatar.GetMovingFrameInfo(ref m_ParentFrame);
            }

            m_RootAnimator.Animate(time, timeRateOfChange, m_ParentFrame, scale);
        }
    }
}
