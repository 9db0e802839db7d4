/*
 * Relays Unity's OnPreCull to static subscribers; the delegate list is static, so every attached
 * instance fires the same subscribers each time its camera culls.
 */
using UnityEngine;

namespace Discord
{
    public class CameraPreCullSignal : MonoBehaviour
    {
        static VoidDelegate Calls;

        public static void Listen(VoidDelegate call)
        {
            Calls += call;
        }

        public static void StopListening(VoidDelegate call)
        {
            Calls -= call;
        }

        void OnPreCull()
        {
            // With no subscribers the delegate is null.
            if (Calls != null)
            {
                Calls();
            }
        }
    }
}
