// Project type: runs a coroutine that belongs to no component, on a hidden object kept across scenes.
using System.Collections;
using UnityEngine;

namespace Discord
{
    public static class EditorCoroutine
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner s_Runner;

        public static Coroutine Start(IEnumerator routine)
        {
            if (s_Runner == null)
            {
                GameObject host = new GameObject("EditorCoroutine");
                host.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(host);
                s_Runner = host.AddComponent<Runner>();
            }
            return s_Runner.StartCoroutine(routine);
        }
    }
}
