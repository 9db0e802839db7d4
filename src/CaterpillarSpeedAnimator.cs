/*
 * Extends the speed animator so the caterpillar's crawl cycle sets how fast its attractors move.
 * Below the minimum bubble count, the speed scale is a flat 0.5. Otherwise, the first half of each
 * cycle slows toward m_OverrideSpeedScale and the second half speeds toward full, both weighted by
 * how far the count exceeds the minimum.
 */
using UnityEngine;

public class CaterpillarSpeedAnimator : SpeedAnimator 
{
    public float m_OverrideSpeedScale = 0.1f;
    public float m_BaseAnimationSpeed = 4.0f;
    public float m_EyeHeight = 0.5f;

    // Update is called once per frame
    void Update()
    {
        base.Update();

        int BubbleCount = m_Avatar.ActiveScaler.m_BubbleCount;
        int MinBubbleCount = m_Avatar.ActiveAttractors.m_MinBubbleCount;

        if (BubbleCount < MinBubbleCount)
        {
            m_Avatar.ActiveAttractors.SetOverrideSpeedScale(0.5f);
            m_AnimationSpeed = m_BaseAnimationSpeed;
        }
        else
        {
            // A count of 15 with a minimum of 10 gives 0.5; a count of twice the minimum or more
            // gives 1.
            float Percent = Mathf.Min(1.0f, (float)(BubbleCount - MinBubbleCount) / (float)MinBubbleCount);
            if (m_AnimationTime < 0.5f)
            {
                m_Avatar.ActiveAttractors.SetOverrideSpeedScale(Mathf.Lerp(0.5f, m_OverrideSpeedScale, Percent));
                m_AnimationSpeed = m_BaseAnimationSpeed * Mathf.Lerp(1.0f, m_OverrideSpeedScale, Percent);
            }
            else
            {
                m_Avatar.ActiveAttractors.SetOverrideSpeedScale(Mathf.Lerp(0.5f, 1.0f, Percent));
                m_AnimationSpeed = m_BaseAnimationSpeed;
            }
            // Eye height follows the root animator's height in this object's local space, plus the
            // fixed offset.
            m_Avatar.ActiveAttractors.m_EyeHeight = m_EyeHeight + transform.worldToLocalMatrix.MultiplyPoint(m_RootAnimator.transform.position).y;
        }
    }
}
