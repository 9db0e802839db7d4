/*
 * Holds static boot-progress flags and an early-exit request shared by every loader instance;
 * subclasses call SignalBootStarted and SignalBootComplete, and an early exit goes ahead only once
 * every registered blocker reports through HandleEarlyExit that it is done, which the caller
 * polls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
    [AddComponentMenu("")]
    public class BootLoader : BootLoaderMonoBehaviour
    {
        private static bool s_Booted = false;
        public static bool Booted { get { return s_Booted; } }

        private static bool s_BootStarted = false;
        public static bool BootStarted { get { return s_BootStarted; } }

        private static bool s_EarlyExitRequested = false;
        private static List<BootExtension> s_EarlyExitBlockers = new List<BootExtension>();
        public static bool EarlyExitRequested { get { return s_EarlyExitRequested; } }

        protected void SignalBootStarted() { s_BootStarted = true; }
        protected void SignalBootComplete() { s_Booted = true; }

        public static void RequestEarlyExit(BootExtension blocker)
        {
            s_EarlyExitRequested = true;
            // A null blocker still sets the request but registers nothing, so HandleEarlyExit can
            // return true at once.
            if (blocker != null)
                s_EarlyExitBlockers.Add(blocker);
        }

        public static bool HandleEarlyExit()
        {
            if (s_EarlyExitBlockers.Count > 0)
            {
                List<int> remove = new List<int>();
                int earlyBlockerCount = s_EarlyExitBlockers.Count;
                for (int i = 0; i < earlyBlockerCount; ++i)
                {
                    if (s_EarlyExitBlockers[i].HandleEarlyExit())
                        remove.Add(i);
                }
                earlyBlockerCount = remove.Count;
                // Removes from the back so the remaining indexes stay valid: with blockers A, B, C
                // where A and C finish, remove holds 0 and 2, index 2 goes first, and only B is
                // left.
                for (int i = earlyBlockerCount - 1; i >= 0; --i)
                {
                    s_EarlyExitBlockers.RemoveAt(remove[i]);
                }
                return s_EarlyExitBlockers.Count == 0;
            }
            return true;
        }
    }
}
