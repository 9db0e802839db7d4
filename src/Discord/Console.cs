// In-game developer console: its log lines go to the engine log.
using UnityEngine;

namespace Discord
{
	public static class Console
	{
		public static void Log(string message)
		{
			Debug.Log(message);
		}

		/// <summary>
		/// A non-empty channel prefixes the line; context is the object the line is about.
		/// </summary>
		public static void Log(string message, string channel, Object context, bool show)
		{
			Debug.Log(string.IsNullOrEmpty(channel) ? message : "[" + channel + "] " + message, context);
		}

		public static void LogWarning(string message, Object context, bool show)
		{
			Debug.LogWarning(message, context);
		}
	}
}
