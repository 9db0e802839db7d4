/*
 * Serializable tuning values: a dead zone, two tracking rates, a speed limit and a curve from 0 at
 * time 0 to 200 at 40.
 */
using System;
using UnityEngine;

namespace Discord
{
    [Serializable]
    public class FocusFollowParams
    {
        public float m_deadZone = 0.2f;
        public float m_velocityTrackingRate = 1.0f;
        public float m_positionTrackingRate = 2.0f;
        public float m_speedLimit = 70;

        public AnimationCurve m_extraTrackingRateWithVel = new AnimationCurve(new Keyframe(0, 0.0f), new Keyframe(40, 200.0f));
    }
}
