// Project type: a smoothed unit direction for surface normals, starting straight up.
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// SmoothDirection for normals that may turn through any angle, even a reversal (the turn
    /// then goes about a perpendicular axis). Starts along +Y.
    /// </summary>
    public class SmoothOmniDirection : SmoothDirection
    {
        public SmoothOmniDirection() : this(1f)
        {
        }

        public SmoothOmniDirection(float rate) : base(rate, VectorUtils.up3)
        {
        }
    }
}
