/*
 * Emits a music pulse and a larger follower pulse at a position, both sized by the owning avatar's
 * current bubble count. OnEnable fills a default bubble-count-to-beats table if none was set in
 * the inspector. CreatePulse uses it to pick a beat length and scales the follower's length by
 * m_MinionDurationMultiple. It then gives the bubble system a pulse whose speed covers the
 * follower's range in the follower's duration.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicPulseAnywhere : MusicSyncMonoBehaviour {
	[System.Serializable]
	public class PulseInfo
	{
		public int BubbleCount;
		public int BeatDuration;
	}
	
	

	public GameObject m_PulsePrefab;
	public GameObject m_MinionPulsePrefab;
	public int m_MinionDurationMultiple = 4;
	
	protected Avatar m_Avatar;
	public List<PulseInfo> m_SizeByBubbleCount;
	
	void OnEnable()
	{
		if (Discord.BootLoader.Booted)
		{
			// Entries must rise in BubbleCount, because CreatePulse keeps the last entry whose
			// threshold is met.
			if(m_SizeByBubbleCount == null || m_SizeByBubbleCount.Count == 0)
			{
				AddPulseInfo(0, 2);
				AddPulseInfo(20, 4);
				AddPulseInfo(75, 6);
				AddPulseInfo(150, 8);
				AddPulseInfo(300, 12);
				AddPulseInfo(600, 16);
			}
		}
	}
	
	private void AddPulseInfo(int bubbleCount, int beats)
	{
		if(m_SizeByBubbleCount == null)
		{
			m_SizeByBubbleCount = new List<PulseInfo>();
		}
		PulseInfo info = new PulseInfo();
		info.BeatDuration = beats;
		info.BubbleCount = bubbleCount;
		m_SizeByBubbleCount.Add(info);
	}
	
	private void CreatePulse(Vector3 position)
	{
		// The avatar lookup is cached; without an avatar there is no bubble count, so no pulse is
		// made.
		if(m_Avatar == null)
		{
			m_Avatar = GetComponentInParent<Avatar>();
			if(m_Avatar == null)
			{
				return;
			}
		}

		int bubbleCount = m_Avatar.Player.Data.GetInt("CurrentBubbleCount");
		
		int beatDuration = 0;
		int minionBeatDuration = 0;
		// With 100 bubbles, the thresholds 0, 20 and 75 match, so the duration is 6 beats and the
		// follower gets 4 × 6 = 24.
		for(int i=0;i<m_SizeByBubbleCount.Count;i++)
		{
			if(bubbleCount >= m_SizeByBubbleCount[i].BubbleCount)
			{
				beatDuration = m_SizeByBubbleCount[i].BeatDuration;
			}
		}
		
		minionBeatDuration = m_MinionDurationMultiple * beatDuration;
		
		Discord.EventManager.Invoke("OnPulse", m_Avatar.gameObject);
		MusicPulseSource.CreatePulse(position, m_PulsePrefab, beatDuration, -1, 2.0f);
		MusicPulseSource minisource = MusicPulseSource.CreateMinionPulse(position, m_MinionPulsePrefab, minionBeatDuration, 2.0f);
		
		float secondsDurationOfMinionPulse = minionBeatDuration / minisource.SyncController.m_BeatsPerMinute * 60;
		float pulseDistance = minisource.m_Range;
		float distancePerSecond = pulseDistance / secondsDurationOfMinionPulse;
		// The range passed is at least 10, even when the follower's range is smaller.
		minisource.m_BubblePulse = BubbleManager.AddPulse(position, distancePerSecond, 5.0f, Mathf.Max(10.0f, pulseDistance));
	}
}
