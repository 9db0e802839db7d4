/*
 * Runs an expanding ring that reaches nearby objects half a beat at a time. On enable it waits for
 * the quantised beat and unlocks m_PulseState. It then gathers responders within m_Range, or coin
 * minion spawners in minion mode, and gives each one a half-beat step from its distance.
 * HandleTrigger advances one step every half beat for m_DurationInBeats * 2 steps, calling
 * PreTrigger, Trigger or a minion effect when the ring reaches each object. Static lists track
 * running pulses and push one out once four of the same kind are running. A finished pulse returns
 * to the object pool after one second.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Discord;

public class MusicPulseSource : MusicSyncMonoBehaviour 
{
	static int m_NextPulseId = 0;
	const int kDrawCircleResolution = 36;

	static List<MusicPulseSource> s_ActiveMinionPulses = new List<MusicPulseSource>();
	static List<MusicPulseSource> s_ActiveNormalPulses = new List<MusicPulseSource>();
	static List<MusicPulseSource> s_ActivePulses = new List<MusicPulseSource>();

	public static List<MusicPulseSource> ActivePulses {
		get {
			return s_ActivePulses;
		}
	}
	
	public bool m_StandardEvents = false;
	public bool m_MinionMode = false;
	public float m_Range = 30.0f;
	public float m_ZeroZone = 0.5f;
	public int m_DurationInBeats = 16;
	public BeatQuantisation m_TriggerQuantise = BeatQuantisation.Quarter;
	public string m_PulseState = string.Empty;
	public StringSet m_ResponderTypes = new StringSet();
	public PulseInstance m_BubblePulse = null;

	public bool m_TriggerAllTypes = false;

	public int Id {
		get {
			return m_PulseId;
		}
	}

	GameObject m_IgnoreResponder = null;
	public void IgnoreResponder( GameObject responder )
	{
		m_IgnoreResponder = responder;
	}

	/// <summary>
	/// The range is duration times speed, so 8 beats at 2 m per beat gives 16 m. Pooled objects
	/// come out disabled, so these fields are set before SetActive runs OnEnable, which starts the
	/// ring with them. An id of 0 or more is kept by OnEnable instead of taking a new one.
	/// </summary>
	public static MusicPulseSource CreatePulse( Vector3 location, GameObject prefab, int durationInBeats, int id = -1, float speedMetersPerBeat = 2 )
	{
		GameObject gameObject;
		MusicPulseSource source;
		if ( prefab != null )
		{
			gameObject = ObjectPoolManager.PopDisabled( prefab, location, Quaternion.identity );
			source = gameObject.GetComponent<MusicPulseSource>();
		}
		else
		{
			gameObject = new GameObject();
			gameObject.transform.parent = Singleton<MusicSync>.Instance.transform;
			gameObject.transform.position = location;
			source = gameObject.AddComponent<MusicPulseSource>();
			source.m_StandardEvents = false;
		}
		
		gameObject.name = "Pulse";
		source.m_Range = durationInBeats * speedMetersPerBeat;
		source.m_DurationInBeats = durationInBeats;

		if (id >= 0)
		{
			source.m_PulseId = id;
		}

		if ( gameObject != null ) {
			gameObject.SetActive(true);
		}

		return source;
	}

	public static MusicPulseSource CreateMinionPulse( Vector3 location, GameObject prefab,  int durationInBeats, float speedMetersPerBeat = 2 )
	{
		GameObject gameObject;
		MusicPulseSource source;
		if ( prefab != null )
		{
			gameObject = ObjectPoolManager.PopDisabled( prefab, location, Quaternion.identity );
			source = gameObject.GetComponent<MusicPulseSource>();
		}
		else
		{
			gameObject = new GameObject();
			// Created inactive so that the fields below are in place before OnEnable starts the
			// ring.
			gameObject.SetActive( false );
			gameObject.transform.position = location;
			gameObject.name = "MinionPulse";
			source = gameObject.AddComponent<MusicPulseSource>();
		}
		
		source.m_MinionMode = true;
		source.m_StandardEvents = false;
		source.m_Range = speedMetersPerBeat * durationInBeats;
		source.m_DurationInBeats = durationInBeats;

		gameObject.SetActive( true );	

		return source;
	}

	/// <summary>
	/// Per-responder state for one ring: the half step for PreTrigger, the half step for Trigger,
	/// and flags so each call fires at most once.
	/// </summary>
	class ResponderHolder {
		public MusicPulseResponder m_Responder;
		public float m_Distance;
		public int m_HalfIndex;
		public int m_PreHalfIndex;
		public bool m_PrePlayed;
		public bool m_Played;
	}
	
	List<ResponderHolder> m_Responders = new List<ResponderHolder>();
	HashSet<string> m_BlockedEvents = new HashSet<string>();

	class MinionPulseInfo : System.IComparable< MinionPulseInfo > {
		public MinionPulseEffect m_Responder;
		public float  m_Distance;
		public int m_HalfIndex;
		/// <summary>
		/// Orders by distance and never returns 0, so spawners at equal distance have no defined
		/// order.
		/// </summary>
		public int CompareTo( MinionPulseInfo other )
		{
			if ( m_Distance < other.m_Distance ) {
				return -1;
			} else {
				return 1;
			}
		}
	}

	PriorityQueue< MinionPulseInfo > m_MinionResponders = new PriorityQueue<MinionPulseInfo>();

	/// <summary>
	/// -1 means no id assigned yet; OnDisable resets it so a pooled object takes a new one.
	/// </summary>
	int m_PulseId = -1;

	/// <summary>
	/// Each enable takes a new pulse id unless CreatePulse gave one, and starts the ring, so pooled
	/// objects are reset by OnDisable first.
	/// </summary>
	void OnEnable()
	{
		if ( BootLoader.Booted ) {
			if ( m_PulseId < 0 ) {
				m_PulseId = m_NextPulseId++;
			}
			Trigger();	
		}
	}
	
	void OnDisable()
	{
		m_Responders.Clear();	
		m_BlockedEvents.Clear();
		while( m_MinionResponders.Count > 0 ) {
			m_MinionResponders.Pop();
		}
		m_CurrHalf = -1;
		m_PulseId = -1;
		m_IgnoreResponder = null;
		// A ring stopped early (pushed out, pooled, destroyed with its level) leaves the lists.
		s_ActivePulses.Remove( this );
		( m_MinionMode ? s_ActiveMinionPulses : s_ActiveNormalPulses ).Remove( this );
		if ( m_BubblePulse != null ) {
			BubbleManager.RemovePulse( m_BubblePulse );
			m_BubblePulse= null;
		}
	}


	void UnlockAndActivateState()
	{

		if ( m_PulseState.Length > 0 ) {
			MusicSync.UnlockPulse( m_PulseState );
		}
	}

	/// <summary>
	/// Minion mode stores the step as ceil(distance * beats * 2 / range). With range 16 and 8
	/// beats, a spawner at 5 m gets step ceil(5 * 16 / 16) = 5, and one inside m_ZeroZone gets step
	/// 0. In normal mode, the ignored GameObject is skipped. A responder inside the zero zone keeps
	/// pre step 0 and trigger step 1.
	/// </summary>
	void Gather()
	{
		if ( m_MinionMode ) {
			List<CoinMinionSpawner> gatheredSpawners = TempObjects.Get< List<CoinMinionSpawner> >();
			CoinMinionSpawner.s_AllMinionSpawners.Query( transform.position, m_Range, gatheredSpawners, false );
			for ( int c = gatheredSpawners.Count, i = 0; i < c; ++i ) {
				CoinMinionSpawner spawner = gatheredSpawners[ i ];
				if ( spawner && !spawner.Popped ) {
					Vector3 deltaPos = spawner.transform.position - transform.position;
					MinionPulseInfo pulseInfo = new MinionPulseInfo();
					pulseInfo.m_Responder = spawner.GetComponent<MinionPulseEffect>();
					if ( pulseInfo.m_Responder == null && spawner.transform.parent ) {
						pulseInfo.m_Responder = spawner.transform.parent.GetComponent<MinionPulseEffect>();
					}
					pulseInfo.m_Distance = deltaPos.magnitude;
					if ( pulseInfo.m_Distance < m_ZeroZone ) {
						pulseInfo.m_HalfIndex = 0;
					} else {
						pulseInfo.m_HalfIndex = Mathf.CeilToInt( pulseInfo.m_Distance * m_DurationInBeats * 2 / m_Range );
					}
					m_MinionResponders.Add( pulseInfo );
				}
			}
			gatheredSpawners.Clear();
			TempObjects.Release( gatheredSpawners );
		} else {

			bool y2dMode = false;
			List< MusicPulseResponder > gathered = TempObjects.Get<List< MusicPulseResponder >>();
			MusicPulseResponder.s_RespondersGrid.Query( transform.position, m_Range, gathered, y2dMode );
			int count = gathered.Count;
			if ( m_Responders == null ) {
				m_Responders = new List<ResponderHolder>();
			} else {
				m_Responders.Clear();
			}
			int halfMax = m_DurationInBeats * 2;
			for ( int i = 0; i < count; ++i ) {
				MusicPulseResponder responder = gathered[ i ];
				if ( responder ) {
					Vector3 deltaPos = responder.transform.position - transform.position;
					if ( y2dMode ) {
						deltaPos.y = 0;
					}
					float distance = deltaPos.magnitude;

					if ( !object.ReferenceEquals( m_IgnoreResponder, responder.gameObject ) ) {
						ResponderHolder holder = new ResponderHolder()
						{
							m_Responder = responder,
							m_Distance = distance,
							m_HalfIndex = 1,
							m_PreHalfIndex = 0,
						};
						if ( distance >= m_ZeroZone ) {
							bool searching = true;
							// Finds the first step k whose radius k / halfMax * range is larger
							// than the distance. With range 16, halfMax 16, distance 5 and offset
							// 1, k is 6, so the pre step is 4 and the trigger step is 5. At 0.8 m,
							// k is 1 and the pre step clamps from -1 to 0.
							for ( int k = 1; k < halfMax + 1 && searching; ++k ) {
								float timeRate = (float)k/(float)halfMax;
								float currentSize = timeRate * m_Range;
								if ( currentSize > distance ) {
									holder.m_PreHalfIndex = Mathf.Max( k -1 - responder.m_PreHalfsOffset, 0 );
									holder.m_HalfIndex = holder.m_PreHalfIndex + responder.m_PreHalfsOffset;
									searching = false;
								}
							}
						}
						m_Responders.Add( holder );
					}
				} 
			}
			gathered.Clear();
			TempObjects.Release( gathered );
		}
	}
	void Trigger()
	{
		StartCoroutine( HandleTrigger() );
	}
	int m_CurrHalf = -1;	
	GameEvent m_Pulse = new GameEvent();
	IEnumerator HandleTrigger()
	{
		yield return MusicSync.GetWaitForIfNeeded( m_TriggerQuantise );
		UnlockAndActivateState();
		
		m_Pulse.Signal();
		Gather();		
		// Steps are half a beat long. The loop runs until step halfs has been processed, so the
		// ring ends at full range.
		float halfDuration = Singleton<MusicSync>.Instance.BeatTimeLength * 0.5f;
		float time = 0.0f;
		int halfs = m_DurationInBeats * 2;
		m_CurrHalf = -1;

		List< MusicPulseSource > checkList = m_MinionMode? s_ActiveMinionPulses : s_ActiveNormalPulses;
		// With four or more running pulses of the same kind, the one at two-thirds through the
		// list is dropped and pooled. For a count of 4, that is index 8 / 3 = 2.
		if ( checkList.Count >= 4 ) {
			MusicPulseSource pushedOut = checkList[ checkList.Count * 2/3 ];
			s_ActivePulses.Remove( pushedOut );
			checkList.Remove( pushedOut );
			ObjectPoolManager.Push( pushedOut.gameObject );
		}
		
		if ( m_MinionMode ) {
			s_ActiveMinionPulses.Add( this );
		} else {
			s_ActiveNormalPulses.Add( this );
		}

		s_ActivePulses.Add( this );
		
		// The current half step is recomputed from elapsed time, so a long frame can skip steps;
		// responders whose exact step is skipped never fire, while minion spawners passed over
		// fire on the step that passes them.
		while ( m_CurrHalf < halfs ) {
			int nextHalf = Mathf.FloorToInt( time/halfDuration );
			if ( m_CurrHalf != nextHalf ) {
				m_CurrHalf = nextHalf;
				for ( int c = m_Responders.Count, i = 0; i < c; ++i ) {
					ResponderHolder holder = m_Responders[ i ];
					if ( !holder.m_PrePlayed && holder.m_PreHalfIndex == m_CurrHalf ) {
						if ( m_TriggerAllTypes || m_ResponderTypes.Contains( holder.m_Responder.m_ObjectType ) ) {
							holder.m_PrePlayed = true;
							holder.m_Responder.PreTrigger( this, -1, true );
						}
					}
					
					if ( !holder.m_Played && holder.m_HalfIndex == m_CurrHalf ) {
						if ( m_TriggerAllTypes || m_ResponderTypes.Contains( holder.m_Responder.m_ObjectType ) ) {
							holder.m_Played = true;
							holder.m_Responder.Trigger( this, -1, true );
						}
					}
				}
				if ( m_MinionResponders.Count > 0  ) {
					// Every queued spawner whose step has been reached fires, so spawners passed
					// during a long frame still fire.
					while( m_MinionResponders.Count > 0 && m_MinionResponders.Peek().m_HalfIndex <= m_CurrHalf ) {
						MinionPulseInfo pulseInfo = m_MinionResponders.Pop();
						if ( pulseInfo.m_Responder != null ) {
							pulseInfo.m_Responder.TriggerPulse();
						}
						
					}
				}
			}
			time += Time.deltaTime;
			// Blocked event names last only one frame.
			m_BlockedEvents.Clear();
			yield return null;
		}

		s_ActivePulses.Remove( this );

		if ( m_MinionMode ) {
			s_ActiveMinionPulses.Remove( this );
		} else {
			s_ActiveNormalPulses.Remove( this );
		}

		// After the ring finishes, the object waits one second before going back to the pool.
		yield return YieldUtils.Seconds( 1.0f );
		ObjectPoolManager.Push( this.gameObject );
	}

	void DrawGizmoCircle( Vector3 pos, float radius, Color col )
	{
		Gizmos.color = col;
		// Draws kDrawCircleResolution straight segments in the XZ plane, starting at +Z.
		Vector3 start = new Vector3( 0, 0, radius );
		for( int i = 0; i < kDrawCircleResolution; ++i )
		{ 
			float ratio = ( i + 1 ) / (float)kDrawCircleResolution; 
			float rad = ratio * Mathf.PI * 2.0f; 
			Vector3 next = new Vector3( Mathf.Sin( rad ) * radius, 0, Mathf.Cos( rad ) * radius ); 
			Gizmos.DrawLine( start+pos, next+pos ); 
			start = next; 
		}
	}

	/// <summary>
	/// Lists the holders whose pre step or trigger step equals the current step. It ignores the
	/// type filter and the played flags.
	/// </summary>
	public void GetCurrentResponders( ref List< MusicPulseResponder > result, bool prePulse )
	{
		result.Clear();
		int count = m_Responders.Count;
		if ( prePulse ) {
			for ( int i = 0; i < count; ++i ) {
				ResponderHolder holder = m_Responders[i];
				if ( holder.m_PreHalfIndex == m_CurrHalf ) {
					result.Add( holder.m_Responder );
				}
			}
		} else {
			for ( int i = 0; i < count; ++i ) {
				ResponderHolder holder = m_Responders[i];
				if ( holder.m_HalfIndex == m_CurrHalf ) {
					result.Add( holder.m_Responder );
				}
			}
		}
	}
	/// <summary>
	/// For step 4 of 16 at range 16 this gives 4. Before the first step, m_CurrHalf is -1, which
	/// gives a negative radius.
	/// </summary>
	float CurrentRadius()
	{
		int halfMax = m_DurationInBeats * 2;
		float timeRate = (float)m_CurrHalf/(float)halfMax;
		return timeRate * m_Range;
	}

	void OnDrawGizmos()
	{
		DrawGizmoCircle( transform.position, m_ZeroZone,Color.green );
		if ( m_MinionMode ) {
			this.DrawGizmoCircle( transform.position, CurrentRadius() ,Color.blue );
		} else {
			
			this.DrawGizmoCircle( transform.position, CurrentRadius() ,Color.red );
		}
	}
}
