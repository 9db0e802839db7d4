/*
 * Base behaviour that lets components schedule callbacks on music timing events through the
 * MusicSync singleton and cancel them later. Each CallOnMusic method forwards the callback, a wait
 * count, a call count and a job type to MusicSync.AddJob. m_Jobs holds whatever is registered
 * through AddJob and RemoveJob. The stop methods pick jobs from that list and hand each one to
 * MusicSync.EndJob. All jobs are ended when the object is destroyed after boot.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class MusicSyncMonoBehaviour : ExtendedMonoBehaviour
{
	// Return a reference to the MusicSync class
	private MusicSync m_SyncController;
	/// <summary>
	/// The lookup is cached once it succeeds. While MusicSync does not exist it returns null and
	/// tries again on the next access, so the scheduling and RTPC methods that use it need the
	/// singleton to exist.
	/// </summary>
	public MusicSync SyncController
	{
		get
		{
			if( m_SyncController == null )
			{ 
				m_SyncController = (Singleton<MusicSync>.Exists)? Singleton<MusicSync>.Instance : null ;
			}
			return m_SyncController;
		}
	}
	
	List<MusicSyncJob> m_Jobs = new List<MusicSyncJob>();
	/// <summary>
	/// Reused scratch list. Jobs are copied into it before ending, so any change to m_Jobs during
	/// EndJob, such as through RemoveJob, does not disturb the loop over them.
	/// </summary>
	List<MusicSyncJob> m_Carry = new List<MusicSyncJob>();
	
	void OnDestroy()
	{
		// Jobs are only ended once booting has finished.
		if( BootLoader.Booted )
		{
			StopAllMusicJobs();
		}
	}
	
	public void RemoveJob( MusicSyncJob job ) 
	{ 
		m_Jobs.Remove( job );
	}
	
	public void AddJob( MusicSyncJob job ) 
	{ 
		m_Jobs.Add( job );
	}
	
	public float GetRemappedRTPC(string name, float minValue, float maxValue)
	{
		float rtpc = SyncController.GetRTPCValue(name);
		// Maps the RTPC linearly onto 0..1 and clamps it. For example, with min 20 and max 60, a
		// value of 40 gives 0.5 and a value of 70 gives 1.
		return Mathf.Clamp01((rtpc - minValue) / (maxValue - minValue));
	}
	
	/// <summary>
	/// The counts are passed through unchanged, so by default a call fires on every event with no
	/// wait. Every type except user cues passes an empty cue name.
	/// </summary>
	public void CallOnMusicHalfBeat( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncHalfBeat, string.Empty );	}
	public void CallOnMusicMeasure( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncMeasure,  string.Empty );	}
	public void CallOnMusicBeat( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )		{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncBeat,     string.Empty );	}
	public void CallOnMusicBar( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )		{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncBar,      string.Empty );	}
	
	public void CallOnMusicGrid( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncGrid,     string.Empty );	}
	public void CallOnMusicSyncEntry( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncEntry,    string.Empty );	}
	public void CallOnMusicSyncExit( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncExit,     string.Empty );	}
	public void CallOnMusicPoint( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )		{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncPoint,    string.Empty );	}
	
	public void CallOnMusicPlaylistStart( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.PlayStarted,    string.Empty );	}
	public void CallOnMusicPlaylistSelect( VoidDelegate call, int waitCount = 0, int callCount = int.MaxValue )	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.PlaylistSelect, string.Empty ); }
	
	// ( For custom design cue calls )
	public void CallOnMusicUserCue( VoidDelegate call, string cueName, int waitCount = 0, int callCount = int.MaxValue)	{	SyncController.AddJob( this, call, waitCount, callCount, MusicSyncJob.JobType.SyncUserCue, cueName );	}
	
	
	
	
	// StopJobsByType
	//
	// Stop a specific type of job from being processed
	// ( I.E. MusicSyncJob.JobType.SyncGrid )
	
	public void StopMusicBeatCalls()	{	StopJobsByType( MusicSyncJob.JobType.SyncBeat );	}
	public void StopMusicBarCalls()		{	StopJobsByType( MusicSyncJob.JobType.SyncBar );	}
	
	public void StopMusicGridCalls()	{	StopJobsByType( MusicSyncJob.JobType.SyncGrid );	}
	public void StopMusicPointCalls()	{	StopJobsByType( MusicSyncJob.JobType.SyncPoint );	}
	/// <summary>
	/// Sync entry and sync exit jobs are stopped together.
	/// </summary>
	public void StopMusicSyncCalls()
	{
		StopJobsByType( MusicSyncJob.JobType.SyncEntry );
		StopJobsByType( MusicSyncJob.JobType.SyncExit );
	}
	
	/// <summary>
	/// Playlist start and playlist select jobs are stopped together.
	/// </summary>
	public void StopPlaylistCalls()
	{
		StopJobsByType( MusicSyncJob.JobType.PlayStarted );
		StopJobsByType( MusicSyncJob.JobType.PlaylistSelect );
	}
	
	public void StopMusicUserCueCalls()		{	StopJobsByType( MusicSyncJob.JobType.SyncUserCue );	}
	
	// StopAllMusicJobs
	// 
	// Call this to nuke all current jobs from this behaviour
	
	public void StopAllMusicJobs() { StopAllJobs(); }
	
	/// <summary>
	/// Does nothing when MusicSync does not exist; otherwise ends every job this behaviour holds.
	/// </summary>
	void StopAllJobs()
	{
		if( Singleton<MusicSync>.Exists )
		{
			m_Carry.Clear();
			
			int count = m_Jobs.Count;
			
			for( int j = 0 ; j < count ; ++j )
			{
				m_Carry.Add( m_Jobs[j] );
			}
			
			MusicSync controller = SyncController;
				
			count = m_Carry.Count;
			
			for( int j = 0 ; j < count ; ++j )
			{
				controller.EndJob( m_Carry[j] );
			}
			
			m_Carry.Clear();
		}
	}
	
	/// <summary>
	/// Same copy-then-end pattern as StopAllJobs, filtered on m_JobType. Unlike StopAllJobs, it
	/// does not check that MusicSync exists before using the controller.
	/// </summary>
	void StopJobsByType( MusicSyncJob.JobType type )
	{
		m_Carry.Clear();
		
		int count = m_Jobs.Count;
		
		for( int j = 0 ; j < count ; ++j )
		{
			if( m_Jobs[j].m_JobType == type )
			{
				m_Carry.Add( m_Jobs[j] );
			}
		}
		
		MusicSync controller = SyncController;
			
		count = m_Carry.Count;
		
		for( int j = 0 ; j < count ; ++j )
		{
			controller.EndJob( m_Carry[j] );
		}
		
		m_Carry.Clear();
	}
}
