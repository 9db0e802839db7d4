/*
 * A list node holding one music-sync callback with its type, owner, cue, delay and call count.
 */
using UnityEngine;

public class MusicSyncJob : Discord.DListNode<MusicSyncJob>
{
	public enum JobType
	{
		PlaylistSelect,
		PlayStarted,
		SyncMeasure,		
		SyncHalfBeat,
		SyncBeat,		
		SyncBar,
		SyncEntry,
		SyncExit,		
		SyncGrid,		
		SyncUserCue,		
		SyncPoint,		
	};
	
	public Discord.VoidDelegate m_Call = null;
	public long m_WaitBeforeCall = 0;
	public long m_RemainingCalls = 0;
	public JobType m_JobType;	
	public MusicSyncMonoBehaviour m_Owner = null;
	public string m_CueName = string.Empty;
	
	/// <summary>
	/// Signals first use up the wait, then call. With wait 1 and calls 2, the third signal returns
	/// false.
	/// </summary>
	public bool Signal()
	{
		if(m_WaitBeforeCall > 0)
		{
			m_WaitBeforeCall--;
		}
		else
		{
			m_Call();
			m_RemainingCalls--;
		}

		return m_RemainingCalls > 0;
	}	
}
