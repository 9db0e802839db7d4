// Project type: display helpers.
using UnityEngine;

namespace Discord
{
    public static class DiscordUtils
    {
        /// <summary>
        /// Passes the values straight to Unity's Screen.SetResolution, with no checking or
        /// clamping.
        /// </summary>
        public static void SetFullScreenFixedRes(int width, int height, bool fullScreen)
        {
            Screen.SetResolution(width, height, fullScreen);
        }
    }
}
