// Project type: a float that approaches its target exponentially at a tracking rate.
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Setting Value sets the target; reading it gives the current value, which Update moves
    /// toward the target, closing 1 - e^(-rate*dt) of the gap (rate per second: 0 never moves,
    /// higher is faster).
    /// </summary>
    public class SmoothFloat
    {
        private float m_Rate;
        private float m_Current;
        private float m_Target;

        public SmoothFloat() : this(1f, 0f)
        {
        }

        public SmoothFloat(float rate) : this(rate, 0f)
        {
        }

        public SmoothFloat(float rate, float initial)
        {
            m_Rate = rate;
            m_Current = initial;
            m_Target = initial;
        }

        public float Value
        {
            get { return m_Current; }
            set { m_Target = value; }
        }

        /// <summary>
        /// True once the current value is within 0.001 of the target.
        /// </summary>
        public bool IsDone
        {
            get { return Mathf.Abs(m_Current - m_Target) < 0.001f; }
        }

        public static implicit operator float(SmoothFloat smooth)
        {
            return smooth.m_Current;
        }

        public void SetTrackingRate(float rate)
        {
            m_Rate = rate;
        }

        public void Update(float dt)
        {
            m_Current = m_Target + (m_Current - m_Target) * Mathf.Exp(-m_Rate * dt);
        }

        public float SetAndUpdate(float dt, float target)
        {
            m_Target = target;
            Update(dt);
            return m_Current;
        }

        /// <summary>
        /// Jumps straight to the value, which also becomes the target.
        /// </summary>
        public void SetNow(float value)
        {
            m_Current = value;
            m_Target = value;
        }
    }
}
