// Stand-in for the Unity engine: Application, SystemInfo, Screen, Resolution, QualitySettings, Cursor, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Application, SystemInfo, Screen, QualitySettings, Cursor and PlayerPrefs
	/// with fixed values and plain fields, where Unity queries the engine, the hardware and the
	/// display.
	/// </summary>
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum CursorLockMode
	{
		None,
		Locked,
		Confined
	}

	/// <summary>A built game (isEditor false) on this machine's network; the host sets the data folders.</summary>
	public static class Application
	{
		static readonly string s_Root = Path.Combine(Path.GetTempPath(), "unity-stand-in");

		/// <summary>
		/// These are fixed here, while Unity reports the real editor, play and focus state and the
		/// project's product name.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static string productName { get { return "Game"; } }

		/// <summary>Via the local network while any of the machine's network interfaces is up, loopback included (a server on this machine is reached through it).</summary>
		public static NetworkReachability internetReachability
		{
			get
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
					if (ni.OperationalStatus == OperationalStatus.Up)
						return NetworkReachability.ReachableViaLocalAreaNetwork;
				return NetworkReachability.NotReachable;
			}
		}

		/// <summary>
		/// These paths are settable here, while in Unity both are read-only and chosen by the
		/// engine for the platform.
		/// </summary>
		public static string persistentDataPath { get; set; } = Path.Combine(s_Root, "persistent");
		public static string streamingAssetsPath { get; set; } = Path.Combine(s_Root, "StreamingAssets");

		/// <summary>Ends the loop after this frame and sends OnApplicationQuit.</summary>
		public static void Quit()
		{
			if (EngineLoop.QuitRequested)
				return;
			EngineLoop.QuitRequested = true;
			Lifecycle.SendQuit();
		}

		/// <summary>Nothing is drawn, so no picture is written.</summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The model, graphics, processor speed and memory figures are fixed here, while Unity
		/// reads them from the device.
		/// </summary>
		public static string deviceModel { get { return "Stand-in PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVersion { get { return "Null 1.0"; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string processorType { get { return "Generic CPU"; } }
		public static int processorFrequency { get { return 3000; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 8192; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		internal Resolution(int w, int h)
		{
			width = w;
			height = h;
			refreshRate = 60;
		}

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		public static Resolution currentResolution { get { return new Resolution(width, height); } }
		public static Resolution[] resolutions
		{
			// This is always these three modes, while Unity lists the modes the monitor supports.
			get { return new[] { new Resolution(1280, 720), new Resolution(1600, 900), new Resolution(1920, 1080) }; }
		}
	}

	public static class QualitySettings
	{
		static int s_Level = 5;

		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
		public static int vSyncCount { get; set; } = 1;
		public static int GetQualityLevel() { return s_Level; }
		/// <summary>
		/// applyExpensiveChanges is ignored here.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Math.Max(0, Math.Min(index, names.Length - 1)); }
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	/// <summary>Kept in "PlayerPrefs.txt" under Application.persistentDataPath, one "key=value" a line (URI-escaped); written by Save and SetString.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values == null || s_LoadedFrom != FilePath)
				{
					s_LoadedFrom = FilePath;
					s_Values = new Dictionary<string, string>();
					if (File.Exists(s_LoadedFrom))
					{
						foreach (string line in File.ReadAllLines(s_LoadedFrom))
						{
							int eq = line.IndexOf('=');
							if (eq > 0)
								s_Values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
						}
					}
				}
				return s_Values;
			}
		}

		static string Escape(string s) { return Uri.EscapeDataString(s); }
		static string Unescape(string s) { return Uri.UnescapeDataString(s); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			// The file is written at once here, while Unity writes preferences to disk on Save or
			// when the application quits.
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values)
				lines.Add(Escape(kv.Key) + "=" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
	}
}
