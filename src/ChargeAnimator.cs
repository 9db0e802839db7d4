/*
 * Advances a looping animation clock at a rate scaled by the parent charge's ratio. It feeds that
 * clock, with the avatar's moving-frame data and scaler size, to the first child node animator.
 */
using UnityEngine;
using Discord;

public class ChargeAnimator : Discord.ExtendedMonoBehaviour
{
    float m_AnimationTime = 0.0f;
    public float m_RateOfChange = 1.0f;

    Avatar m_Avatar;
    Charge m_Charge;
    NodeAnimator m_RootNode;

    MovingFrameInfo m_ParentFrame = new MovingFrameInfo();

    // Use this for initialization
    void Start()
    {
        m_Avatar = base.GetComponentInParent<Avatar>();
        m_Charge = base.GetComponentInParent<Charge>();
    }

    /// <summary>
    /// Wraps by whole steps into 0..1 and leaves exactly 1 as 1: 2.3 becomes 0.3, and -0.2 becomes
    /// 0.8.
    /// </summary>
    float GetAnimationBetween01(float animationTime)
    {
        while (animationTime > 1.0f)
        {
            --animationTime;
        }
        while (animationTime < 0.0f)
        {
            ++animationTime;
        }
        return animationTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_Avatar == null)
	    {
		    return;
	    }
        float currentScale = 1.0f;
        if (m_Avatar.ActiveScaler != null)
        {
            currentScale = m_Avatar.ActiveScaler.GetScale();
        }

        float timeRateOfChange = m_RateOfChange;
        if (m_Charge != null)
        {
            // A ratio of zero freezes the clock; the scaled rate is also passed on to the
            // animator.
            timeRateOfChange *= m_Charge.ChargeRatio;
        }
        float timePassed = Time.deltaTime * timeRateOfChange;
        m_AnimationTime = GetAnimationBetween01(m_AnimationTime + timePassed);

        ApplyAnimationTime(m_AnimationTime, timeRateOfChange, currentScale);
    }

    public void ApplyAnimationTime(float time, float timeRateOfChange, float scale)
    {
        // Looked up on first use, and looked up again each frame while none is found.
        if (m_RootNode == null)
        {
            m_RootNode = GetComponentInChildren<NodeAnimator>();
        }
        if (m_RootNode)
        {
            if (m_Avatar)
            {
                m_Avatar.GetMovingFrameInfo(ref m_ParentFrame);
            }
            m_RootNode.Animate(time, timeRateOfChange, m_ParentFrame, scale);
        }
    }
}
