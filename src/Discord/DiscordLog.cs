///DiscordLog.cs
///
///Encapsulates the Unity Debug Logging.

using UnityEngine;
using System;
using System.Diagnostics;

namespace Discord
{
    public class DiscordLog : DiscordSystem<DiscordLog>
    {
        /// <summary>
        /// Conditional strips every call to this method, including evaluation of its arguments,
        /// unless PRIVATE_BUILD is defined where the call is compiled, so none of these logging
        /// methods produce output otherwise.
        /// </summary>
        [Conditional("PRIVATE_BUILD")]
        public static void Message(GameObject src, string text)
        {
            // The GameObject overloads read src.name, so src must not be null; src is also passed
            // on as the console context object.
            string srcName = src.name;
            string message = "<color=orange>[Discord:" + srcName + "]</color> " + text;
            UnityEngine.Debug.Log(message, src);
        }
        [Conditional("PRIVATE_BUILD")]
        public static void Message(string text, UnityEngine.Object obj = null)
        {
            // The rich-text color tag shows the bracketed prefix in orange in the Unity console,
            // and obj, when given, is the context object Unity highlights when the entry is
            // clicked.
            string message = "<color=orange>[Discord]</color> " + text;
            UnityEngine.Debug.Log(message, obj);
        }

        [Conditional("PRIVATE_BUILD")]
        public static void Message(string src, string text, UnityEngine.Object obj = null)
        {
            // The string src overloads put the given name after the colon in the prefix, in place
            // of a GameObject's name.
            string message = "<color=orange>[Discord:" + src + "]</color> " + text;
            UnityEngine.Debug.Log(message, obj);
        }

        /// <summary>
        /// Warning and Error repeat the three Message overloads with the same prefix format at
        /// their own log levels.
        /// </summary>
        [Conditional("PRIVATE_BUILD")]
        public static void Warning(GameObject src, string text)
        {
            string srcName = src.name;
            string message = "<color=orange>[Discord:" + srcName + "]</color> " + text;
            UnityEngine.Debug.LogWarning(message, src);
        }
        [Conditional("PRIVATE_BUILD")]
        public static void Warning(string text, UnityEngine.Object obj = null)
        {
            string message = "<color=orange>[Discord]</color> " + text;
            UnityEngine.Debug.LogWarning(message, obj);
        }

        [Conditional("PRIVATE_BUILD")]
        public static void Warning(string src, string text, UnityEngine.Object obj = null)
        {
            string message = "<color=orange>[Discord:" + src + "]</color> " + text;
            UnityEngine.Debug.LogWarning(message, obj);
        }

        [Conditional("PRIVATE_BUILD")]
        public static void Error(GameObject src, string text)
        {
            string srcName = src.name;
            string message = "<color=orange>[Discord:" + srcName + "]</color> " + text;
            UnityEngine.Debug.LogError(message, src);
        }
        [Conditional("PRIVATE_BUILD")]
        public static void Error(string text, UnityEngine.Object obj = null)
        {
            string message = "<color=orange>[Discord]</color> " + text;
            UnityEngine.Debug.LogError(message, obj);
        }

        [Conditional("PRIVATE_BUILD")]
        public static void Error(string src, string text, UnityEngine.Object obj = null)
        {
            string message = "<color=orange>[Discord:" + src + "]</color> " + text;
            UnityEngine.Debug.LogError(message, obj);
        }

        [Conditional("PRIVATE_BUILD")]
        public static void Exception(Exception exception, UnityEngine.Object obj = null)
        {
            // Unlike the other methods, exceptions are logged without the colored prefix.
            UnityEngine.Debug.LogException(exception, obj);
        }

    }
}
