using System.Collections.Generic;

/// <summary>
/// Keeps the puzzle LightCounters in play; the puzzles are complete when every tracked counter is
/// complete or activating.
/// </summary>
public static class MusicStemExitChecker
{
	static List<LightCounter> s_Challenges = new List<LightCounter>();

	public static void TrackChallenge(LightCounter counter)
	{
		if (!s_Challenges.Contains(counter))
		{
			s_Challenges.Add(counter);
		}
	}

	public static void StopTrackingChallenge(LightCounter counter)
	{
		s_Challenges.Remove(counter);
	}

	public static bool PuzzlesComplete()
	{
		for (int i = 0, count = s_Challenges.Count; i < count; ++i)
		{
			if (s_Challenges[i] && !(s_Challenges[i].IsComplete || s_Challenges[i].IsActivating))
			{
				return false;
			}
		}
		return true;
	}
}
