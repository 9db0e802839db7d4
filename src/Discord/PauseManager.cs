// Game pause: paused (Time.timeScale 0) while any requester holds it; pausing can be blocked.
using UnityEngine;

namespace Discord
{
	public static class PauseManager
	{
		private static BlockingSet s_Pausers = new BlockingSet();
		private static BlockingSet s_Blockers = new BlockingSet();
		private static float s_UnpauseTime = 0.0f;

		public static bool IsGamePaused { get { return s_Pausers.IsSet; } }
		public static bool CanPauseGame { get { return !s_Blockers.IsSet; } }

		/// <summary>
		/// Real seconds since the game last left pause.
		/// </summary>
		public static float TimeSinceUnpause { get { return Time.realtimeSinceStartup - s_UnpauseTime; } }

		public static void PauseGame(Object requester)
		{
			s_Pausers.Block(requester);
			Time.timeScale = 0.0f;
		}

		public static void UnPause(Object requester)
		{
			if (s_Pausers.IsSet)
			{
				s_Pausers.Unblock(requester);
				if (!s_Pausers.IsSet)
				{
					Time.timeScale = 1.0f;
					s_UnpauseTime = Time.realtimeSinceStartup;
				}
			}
		}

		public static void BlockGamePause(Object blocker)
		{
			s_Blockers.Block(blocker);
		}

		public static void UnBlockGamePause(Object blocker)
		{
			s_Blockers.Unblock(blocker);
		}
	}
}
