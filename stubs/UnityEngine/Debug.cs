// Stand-in for the Unity engine: Debug (one line per message on stdout), Gizmos (draws nothing), GUI, GUIStyle.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always false here; Unity returns true in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		/// <summary>
		/// context is ignored; Unity uses it to select the object in the Editor console.
		/// </summary>
		static void Write(string prefix, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			text = text.Replace("\r", "").Replace("\n", " | ");
			Console.Out.WriteLine(prefix + text);
		}

		public static void Log(object message) { Write("", message, null); }
		public static void Log(object message, Object context) { Write("", message, context); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), null); }
		public static void LogWarning(object message) { Write("Warning: ", message, null); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message, context); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args), null); }
		public static void LogError(object message) { Write("Error: ", message, null); }
		public static void LogError(object message, Object context) { Write("Error: ", message, context); }
		public static void LogException(Exception exception) { LogException(exception, null); }

		/// <summary>Type, message and the innermost stack frame of the game's code, on one line.</summary>
		public static void LogException(Exception exception, Object context)
		{
			string where = "";
			if (exception.StackTrace != null)
			{
				string[] frames = exception.StackTrace.Split('\n');
				string frame = Array.Find(frames, f => !f.Trim().StartsWith("at UnityEngine.") && !f.Trim().StartsWith("at System."));
				where = " " + (frame ?? frames[0]).Trim();
			}
			Write("Exception: ", exception.GetType().FullName + ": " + exception.Message + where, context);
		}

		public static void Break()
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	/// <summary>Nothing is drawn: OnGUI is never sent by the loop.</summary>
	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style) { }
	}
}
