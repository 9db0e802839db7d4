/*
 * Pulses a Text's alpha between m_MinValue and m_MaxValue along a sine wave of m_Freq cycles per
 * second.
 */
using UnityEngine;
using UnityEngine.UI;
using Discord;

public class LoadingPulse : MonoBehaviour
{
    public Text m_Target;
    public float m_Freq = 0.25f;
    public float m_MinValue = 0.5f;
    public float m_MaxValue = 1.0f;

    private void Update()
    {
        // At 0.25 cycles per second one pulse lasts four seconds; real time keeps it moving even
        // when the time scale is zero.
        float scale = (Mathf.Sin(Time.realtimeSinceStartup * m_Freq * Mathf.PI * 2.0f) * 0.5f) + 0.5f;

        float alpha = Mathf.Lerp(m_MinValue, m_MaxValue, scale);

        Color col = m_Target.color;
        col.a = alpha;

        m_Target.color = col;

    }
}
