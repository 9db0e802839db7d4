/*
 * Each physics step resizes this object uniformly so the volume of its genus 0 child attractors
 * approaches their bubble volume divided by a desired density, and derives a clamped speed factor
 * from that bubble volume. Attractors are gathered once in Start after boot, and the getters
 * expose the latest results.
 */
using UnityEngine;

public class Scaler : MonoBehaviour {

    BubbleAttractor[] m_Attractors;
    float             m_CurrentScale;

    public int   m_BubbleCount;

    public float m_DesiredBubbleDensity = 1;

    public float m_MaxScale = 2.0f;
    public float m_MinScale = 0.1f;

    public float m_SpeedScaleForZero = 1;
    public float m_SpeedScaleForOne = 4;

    float m_CurrentSpeedScale = 1.0f;

    void Start () {
        if (Discord.BootLoader.Booted) {
            m_Attractors = GetComponentsInChildren<BubbleAttractor>();
            UpdateScale();
        }
    }

    void FixedUpdate () {
        // No attractors were fetched if Start ran before boot, so the scale is left alone.
        if (m_Attractors != null)
            UpdateScale();
    }

    void UpdateScale() {
        float bubbleVolume = 0.0f;
        float totalVolume  = 0.0f;

        // Reset each pass, since the total is rebuilt from the attractors every step.
        m_BubbleCount = 0;

        foreach (BubbleAttractor attractor in m_Attractors) {
            if (attractor.m_Genus ==0) {
                bubbleVolume += attractor.BubbleVolume();
                totalVolume  += attractor.Volume();

                m_BubbleCount+=attractor.BubbleCount();
            }
        }

        float desiredVolume = bubbleVolume / m_DesiredBubbleDensity;
        // Without genus 0 volume the scale is kept (a ratio of 1) rather than divided by zero.
        float desiredAtScaleOne = totalVolume > 0.0f ? (desiredVolume / totalVolume) : 1.0f;
        // Volume grows with the cube of linear size, so a volume ratio of 8 gives a scale factor
        // of about 2.
        float scaleAmount = Mathf.Pow(desiredAtScaleOne,0.33333f);

        SetSpeedScale(bubbleVolume);
        // The first pass starts from a scale of 0, which clamps up to m_MinScale before later
        // passes adjust it.
        SetScale(m_CurrentScale*scaleAmount);

    }

    void SetScale(float scale) {
        float clampedScale = Mathf.Clamp(scale, m_MinScale ,m_MaxScale);
        transform.localScale =  new Vector3(clampedScale,clampedScale,clampedScale);
        m_CurrentScale = clampedScale;
    }

    void SetSpeedScale(float vol) {
        // A volume of 0 gives m_SpeedScaleForZero (1); a volume of 1 gives 1 times 4 plus 1, which
        // is 5, then clamped to 0 to 10.
        float scaleAmount = Mathf.Pow(vol,0.333333f) * m_SpeedScaleForOne + m_SpeedScaleForZero;
        m_CurrentSpeedScale = Mathf.Clamp(scaleAmount ,0,10);

    }

    public float GetScale() {
        return m_CurrentScale;
    }

    public float GetSpeedScale() {
        return m_CurrentSpeedScale;
    }
    
}
