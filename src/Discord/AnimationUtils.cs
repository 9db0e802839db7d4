// Project type: animation helpers.
using UnityEngine;

namespace Discord
{
    public static class AnimationUtils
    {
        /// <summary>
        /// The time of the curve's last key, or 0 for a curve without keys.
        /// </summary>
        public static float AnimationCurveTotalTime(AnimationCurve curve)
        {
            return curve.length > 0 ? curve[curve.length - 1].time : 0f;
        }
    }
}
