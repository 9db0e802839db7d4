// Stand-in for the Unity engine: Input (state set by the host or a test for the next frame) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97,
		D = 100,
		S = 115,
		W = 119,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F9 = 290,
		F10 = 291,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	/// <summary>
	/// Set* calls change the state seen from the next frame; Down/Up are the differences between
	/// that frame's state and the previous frame's, computed when the frame starts.
	/// </summary>
	public static class Input
	{
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly HashSet<string> s_NextButtons = new HashSet<string>();
		static HashSet<string> s_Buttons = new HashSet<string>();
		static HashSet<string> s_PrevButtons = new HashSet<string>();
		static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>();

		public static bool simulateMouseWithTouches { get; set; }
		public static Vector3 mousePosition { get; private set; }

		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		public static void SetButton(string buttonName, bool down)
		{
			if (down)
				s_NextButtons.Add(buttonName);
			else
				s_NextButtons.Remove(buttonName);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				s_NextKeys.Add(key);
			else
				s_NextKeys.Remove(key);
		}

		/// <summary>Mouse button n is KeyCode.Mouse0 + n.</summary>
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		internal static void BeginFrame()
		{
			s_PrevButtons = s_Buttons;
			s_Buttons = new HashSet<string>(s_NextButtons);
			s_PrevKeys = s_Keys;
			s_Keys = new HashSet<KeyCode>(s_NextKeys);
		}

		internal static void Clear()
		{
			s_Axes.Clear();
			s_NextButtons.Clear();
			s_Buttons = new HashSet<string>();
			s_PrevButtons = new HashSet<string>();
			s_NextKeys.Clear();
			s_Keys = new HashSet<KeyCode>();
			s_PrevKeys = new HashSet<KeyCode>();
			mousePosition = Vector3.zero;
			simulateMouseWithTouches = false;
		}

		public static float GetAxis(string axisName)
		{
			float v;
			return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool GetButton(string buttonName) { return s_Buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_Buttons.Contains(buttonName) && !s_PrevButtons.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return !s_Buttons.Contains(buttonName) && s_PrevButtons.Contains(buttonName); }

		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key) && !s_PrevKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_Keys.Contains(key) && s_PrevKeys.Contains(key); }
	}
}
