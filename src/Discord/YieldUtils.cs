// Project type: cached coroutine yield instructions.
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    public static class YieldUtils
    {
        public static readonly WaitForFixedUpdate FixedUpdate = new WaitForFixedUpdate();
        public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();

        // Random waits would fill the cache without end, so it stops growing at this size.
        private const int k_MaxCached = 256;
        private static Dictionary<float, WaitForSeconds> s_Seconds = new Dictionary<float, WaitForSeconds>();

        /// <summary>
        /// A wait of the given scaled seconds, shared between callers asking for the same time.
        /// Also usable as 0.5f.Seconds().
        /// </summary>
        public static WaitForSeconds Seconds(this float seconds)
        {
            WaitForSeconds wait;
            if (!s_Seconds.TryGetValue(seconds, out wait))
            {
                wait = new WaitForSeconds(seconds);
                if (s_Seconds.Count < k_MaxCached)
                {
                    s_Seconds[seconds] = wait;
                }
            }
            return wait;
        }

        /// <summary>
        /// A wait of a random time between min and max.
        /// </summary>
        public static WaitForSeconds Seconds(float min, float max)
        {
            return new WaitForSeconds(Random.Range(min, max));
        }
    }
}
