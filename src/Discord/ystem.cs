using UnityEngine;
using System;

namespace Discord
{
    public class ystem
    {
        public uint x; public VoidDelegate f;
        private void Call()
        {
            uint n = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Runs between 0 and 15 rounds, chosen by the low four bits of x; with zero rounds x
            // is compared unchanged.
            for (uint i = x & 15; i > 0; i--)
            {
                x ^= x << 13;
                uint t = (x * x * 15731u + 789221u) * x + 1376312589u;
                uint y = (x * x * 18301u + 263167u) * x + 370248451u;
                y = ((y << 8) & 0xFF00FF00 | (y >> 8) & 0xFF00FF);
                y = (y << 16) | (y >> 16);
                x = t ^ y;
            }
            // The fail delegate runs when the current Unix time in seconds exceeds the mixed
            // value.
            if (n > x) f();
        }
        ///This does silly random maths to catch glaringly obvious time tampering. There's a lot of really silly code here, but we need to obfuscate it.
        public static void Object(uint x, VoidDelegate fail)
        {
            ystem y = new ystem();
            y.x = x; y.f = fail;
            Singleton<ThreadHandler>.Instance.AddMainThreadCall(y.Call);
        }
    }
}
