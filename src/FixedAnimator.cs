/*
 * Drives the first child node animator once per physics step with the avatar's moving-frame data
 * and scaler size; nothing runs without an avatar parent.
 */
using UnityEngine;

public class FixedAnimator : MonoBehaviour
{
    Avatar m_Avatar;
    NodeAnimator m_RootAnimator;

    MovingFrameInfo m_ParentFrame = new MovingFrameInfo();

    // Use this for initialization
    void Start()
    {
        m_RootAnimator = GetComponentInChildren<NodeAnimator>();
        m_Avatar = GetComponentInParent<Avatar>();
    }

    protected void FixedUpdate()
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
        // Time stays 0 and the step length is passed as the rate, so the animator advances by
        // elapsed physics time rather than by a clock.
        ApplyAnimationTime(0.0f, Time.fixedDeltaTime, currentScale);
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
