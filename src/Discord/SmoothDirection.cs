// Project type: a unit direction that turns toward its target exponentially at a tracking rate.
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Value sets the target direction (normalised; a zero vector is ignored) and reads the
    /// current one. Update turns along the arc between them, closing 1 - e^(-rate*dt) of the angle.
    /// Starts facing +Z.
    /// </summary>
    public class SmoothDirection
    {
        private float m_Rate;
        private Vector3 m_Current;
        private Vector3 m_Target;

        public SmoothDirection(float rate) : this(rate, VectorUtils.forward3)
        {
        }

        protected SmoothDirection(float rate, Vector3 initial)
        {
            m_Rate = rate;
            m_Current = initial;
            m_Target = initial;
        }

        public Vector3 Value
        {
            get { return m_Current; }
            set
            {
                Vector3 direction = value.SafeNormalize();
                if (direction != VectorUtils.zero3)
                {
                    m_Target = direction;
                }
            }
        }

        public static implicit operator Vector3(SmoothDirection smooth)
        {
            return smooth.m_Current;
        }

        public void SetTrackingRate(float rate)
        {
            m_Rate = rate;
        }

        public void Update(float dt)
        {
            m_Current = Vector3.Slerp(m_Current, m_Target, 1f - Mathf.Exp(-m_Rate * dt)).SafeNormalize();
        }

        /// <summary>
        /// Jumps straight to the direction, which also becomes the target.
        /// </summary>
        public void SetNow(Vector3 value)
        {
            Value = value;
            m_Current = m_Target;
        }

        /// <summary>
        /// Turns the target by a heading and a pitch in radians (see MathUtils.CalcAnglesFromDir);
        /// pitch stops just short of straight up or down.
        /// </summary>
        public void AddFromAngles(float yaw, float pitch)
        {
            float spin = 0f;
            float elevation = 0f;
            MathUtils.CalcAnglesFromDir(m_Target, ref spin, ref elevation);
            float limit = Mathf.PI * 0.5f - 0.01f;
            m_Target = MathUtils.CalcDirFromAngles(spin + yaw, Mathf.Clamp(elevation + pitch, -limit, limit));
        }
    }
}
