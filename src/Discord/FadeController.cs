/*
 * Drives a full-screen black overlay: setting Value clamps it to 0..1, eases it with a smoothstep
 * curve to get the image's alpha, and switches the canvas off once that alpha is effectively zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord
{
    public class FadeController : MonoBehaviour
    {
        //=====================================================================
        #region Variables
        public Image m_Target;
        public Canvas m_Canvas;
        private float m_Value;
        #endregion
        //=====================================================================
        #region Getters/Setters

        public float Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = Mathf.Clamp01(value);
                SetFade(m_Value);
            }
        }
        private void SetFade(float value)
        {
            float smoothStepValue = Mathf.SmoothStep(0.0f, 1.0f, value);
            m_Target.color = new Color(0, 0, 0, smoothStepValue);
            // For a Value of 0.01 the smoothstep gives about 0.0003, below 0.001, so the canvas is
            // disabled instead of drawing an almost invisible image.
            m_Canvas.enabled = smoothStepValue > 0.001f;
        }
        #endregion


    }
}
