/*
 * Sets a light's range and intensity from curves over the owning player's smoothed bubble count.
 * The default curves go from range 6 and intensity 2.55 at zero bubbles to 30.5 and 6.5 at 1000.
 */
using UnityEngine;
using Discord;

public class LightBrightnessOnBubbleCount : PlayerSpecificMonoBehaviour
{
    public Light m_Light;
    public AnimationCurve m_BrightnessByBubbles = new AnimationCurve(
        new Keyframe(0, 2.55f),
        new Keyframe(1000, 6.5f));

    public AnimationCurve m_RangeByBubbles = new AnimationCurve(
        new Keyframe(0, 6),
        new Keyframe(1000, 30.5f));

    public SmoothFloat m_SmoothBubbleCount = new SmoothFloat(1, 0);

    void Update()
    {
        // Nothing changes until a player claims this object.
        if (IsClaimed)
        {
            int intBubbleCount = Player.Data.GetInt("CurrentBubbleCount");
            float smoothBubbleCount = m_SmoothBubbleCount.SetAndUpdate(Time.deltaTime, intBubbleCount);

            m_Light.range = m_RangeByBubbles.Evaluate(smoothBubbleCount);
            m_Light.intensity = m_BrightnessByBubbles.Evaluate(smoothBubbleCount);
        }
    }
}
