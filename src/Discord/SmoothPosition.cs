// Project type: a position that approaches its target exponentially at a tracking rate.
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// As SmoothFloat, for a Vector3: Value sets the target and reads the current position.
    /// </summary>
    public class SmoothPosition
    {
        private float m_Rate;
        private Vector3 m_Current;
        private Vector3 m_Target;

        public SmoothPosition(float rate)
        {
            m_Rate = rate;
        }

        public Vector3 Value
        {
            get { return m_Current; }
            set { m_Target = value; }
        }

        public static implicit operator Vector3(SmoothPosition smooth)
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

        public Vector3 SetAndUpdate(float dt, Vector3 target)
        {
            m_Target = target;
            Update(dt);
            return m_Current;
        }

        public void SetNow(Vector3 value)
        {
            m_Current = value;
            m_Target = value;
        }
    }
}
