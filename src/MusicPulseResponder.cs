/*
 * Keeps a static registry of enabled responders so pulse sources and other callers can find them
 * by position or by type. The registry has three parts: an array packed by swap removal and
 * indexed by each responder's m_Linkage, one spatial grid over all responders, and one grid for
 * each ObjectName. OnEnable registers a responder only once BootLoader.Booted is true, and
 * OnDisable unregisters it. A movable responder also runs a coroutine that moves its grid entries
 * when it drifts. Trigger and PreTrigger signal events, record tracking counts or post a sound
 * event, then forward the call to each active MusicPulseResponse found under the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

public class MusicPulseResponder : MusicSyncMonoBehaviour {	
	#region static
	/// <summary>
	/// Only the first s_Count slots hold responders; slots from s_Count up to s_Capacity are null.
	/// </summary>
	public static MusicPulseResponder[] s_AllResponders = null;
	static int s_Capacity = 0;
	static int s_Count = 0;
	public static GridContainer<MusicPulseResponder> s_RespondersGrid = new GridContainer<MusicPulseResponder> ();
	public static Dictionary< string,GridContainer<MusicPulseResponder> > s_PerTypeResponders = new Dictionary<string, GridContainer<MusicPulseResponder>>();
	public static int Count { get { return s_Count; } }

	/// <summary>
	/// Searches only the grid for this exact ObjectName key. An unknown type clears result instead
	/// of leaving stale entries, and the same list is returned so calls can be chained.
	/// </summary>
	public static List<MusicPulseResponder> GetResponders( string objectType, Vector3 position, float radius, ref List<MusicPulseResponder> result )
	{		
		GridContainer<MusicPulseResponder> responders = null;
		if ( s_PerTypeResponders.TryGetValue( objectType, out responders ) ) {
			responders.Query( position, radius, result, false );
		} else {
			result.Clear();
		}
		return result;
	}
	
	public static List<MusicPulseResponder> GetAllResponders( string objectType, ref List<MusicPulseResponder> result )
	{		
		GridContainer<MusicPulseResponder> responders = null;
		if ( s_PerTypeResponders.TryGetValue( objectType, out responders ) ) {
			responders.QueryAll( ref result );
		} else {
			result.Clear();
		}
		return result;
	}

	/// <summary>
	/// A responder is added only while m_Linkage is -1, so a repeated call does nothing. When the
	/// array is full, it doubles with a floor of 256: the first add allocates 256 slots, and the
	/// 257th copies the 256 existing entries into 512.
	/// </summary>
	static void AddResponder( MusicPulseResponder responder )
	{
		if (responder.m_Linkage == -1)
		{
			if ( s_AllResponders == null ||  s_Count >= s_Capacity )
			{
				int newCapacity = Mathf.Max( 256, s_Capacity * 2 );
				MusicPulseResponder[] newArray = new MusicPulseResponder[newCapacity];
				if ( s_AllResponders != null ) {
					for (int count = s_Capacity, i = 0; i < count; ++i) {
						newArray[i] = s_AllResponders[i];
					}
				}
				s_AllResponders = newArray;
				s_Capacity = newCapacity;
			}

			// Storing the slot index on the responder lets RemoveResponder free it without a
			// search.
			responder.m_Linkage = s_Count;
			s_AllResponders[s_Count] = responder;
			++s_Count;

			GridContainer<MusicPulseResponder> responders;
			// The per-type grid is created on first use, keyed by the composed ObjectName rather
			// than by m_ObjectType alone.
			if ( !s_PerTypeResponders.TryGetValue( responder.ObjectName, out responders ) ) {
				responders = new GridContainer<MusicPulseResponder>();
				s_PerTypeResponders[ responder.ObjectName ] = responders;
			}
			

			// m_AddedPosition is the key both grids filed the entry under. Remove and Update must
			// be given this same position, so it has to follow every move of the entries.
			responder.m_AddedPosition = responder.transform.position;
			responders.Add( responder.m_AddedPosition, responder );
			s_RespondersGrid.Add( responder.m_AddedPosition, responder );
				
			if ( responder.m_Movable ) {
				responder.StartCoroutine( responder.MusicPulseResponder_GridContainerUpdate( responders ));
			}
		}
	}

	/// <summary>
	/// While the object stays within 0.1 units of its stored key (squared distance 0.01), this
	/// sleeps for a random 0.1 to 0.2 seconds, which spreads many responders' checks over time.
	/// Once it moves farther, both grids are re-keyed and the stored key is updated, and the check
	/// repeats on the next frame.
	/// </summary>
	IEnumerator MusicPulseResponder_GridContainerUpdate( GridContainer<MusicPulseResponder> gridContainer )
	{
		while (true)
		{
			float distSq = VectorUtils.DistanceSq( m_AddedPosition, transform.position );
			
			if ( distSq < 0.01f ) {
				yield return YieldUtils.Seconds( UnityEngine.Random.Range( 0.1f,0.2f ) );
			} else {
				
				s_RespondersGrid.Update( m_AddedPosition, transform.position, this );
				gridContainer.Update( m_AddedPosition, transform.position, this );
				m_AddedPosition = transform.position;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Removes by swapping in the last entry. With 5 registered and linkage 1 removed, s_Count
	/// drops to 4, the entry in slot 4 moves to slot 1 and takes linkage 1, and slot 4 is nulled.
	/// Grid removal uses m_AddedPosition, the last key the grids saw.
	/// </summary>
	static void RemoveResponder( MusicPulseResponder responder )
	{
		if (responder.m_Linkage >= 0)
		{
			--s_Count;

			if (responder.m_Linkage == s_Count) {
				s_AllResponders[s_Count] = null;
				responder.m_Linkage = -1;
			} else {
				MusicPulseResponder movedResponder = s_AllResponders[s_Count];
				movedResponder.m_Linkage = responder.m_Linkage;
				responder.m_Linkage = -1;
				s_AllResponders[movedResponder.m_Linkage] = movedResponder;
				s_AllResponders[s_Count] = null;
			}
			s_RespondersGrid.Remove( responder.m_AddedPosition, responder );

			GridContainer<MusicPulseResponder> responders;
			if ( s_PerTypeResponders.TryGetValue( responder.ObjectName, out responders ) ) {
				responders.Remove( responder.m_AddedPosition, responder );
			}
		}
	}
	#endregion

	public string m_ObjectType = "unknown";
	/// <summary>
	/// MusicPulseSource.Gather reads this as the number of half-beat steps between a responder's
	/// PreTrigger and its Trigger.
	/// </summary>
	public int m_PreHalfsOffset = 1;
	public bool m_Movable;
	/// <summary>
	/// Slot in s_AllResponders, or -1 while not registered.
	/// </summary>
	int m_Linkage = -1;
	
	string m_ComposedName;
	/// <summary>
	/// The composed name is cached after the first read, so later changes to m_ObjectType or the
	/// markup do not change it. The markup's m_name is used when set; otherwise the markup object's
	/// own name is appended.
	/// </summary>
	public string ObjectName { 
		get {
			if ( string.IsNullOrEmpty( m_ComposedName ) ) {
				MusicPulseResponderMarkUp  markUp = GetComponentInParent<MusicPulseResponderMarkUp >();
				if ( markUp != null ) {
					if ( string.IsNullOrEmpty( markUp.m_name ) ) {
						m_ComposedName = m_ObjectType + markUp.name;
					} else {
						m_ComposedName = m_ObjectType + markUp.m_name;
					}
				} else {
					m_ComposedName = m_ObjectType;
				}
			}
			return m_ComposedName;
		}
	}

	MusicPulseResponse[] m_Responses;

	StructuralLOD m_StructuralLOD;
	/// <summary>
	/// The first read only looks up the StructuralLOD and returns false. If none is found, every
	/// read searches again and returns false.
	/// </summary>
	public bool Visible { 
		get {
			if ( m_StructuralLOD == null ) {
				m_StructuralLOD = GetComponentInChildren<StructuralLOD>();
				return false;
			} else {
				return m_StructuralLOD.IsCameraVisible;
			}
		}
	}	
	/// <summary>
	/// Includes inactive children and is cached once. The trigger loops skip null entries and
	/// inactive responses.
	/// </summary>
	public MusicPulseResponse[] Responses { 
		get {
			if ( m_Responses == null ) {
				m_Responses = GetComponentsInChildren<MusicPulseResponse>( true );
			}
			return m_Responses;
		}
	}

	public void Trigger( MusicPulseSource source, int note, bool triggerEvent )
	{
		if ( !enabled ) {
			return;	
		}

		if ( triggerEvent ) {
			m_Pulse.Signal();
		}

		// Calls with no source are counted under a trigger_midi key and pulse calls under a
		// trigger_pulse key. Each id is built once per responder so repeated calls do not
		// concatenate strings again.
		if ( Singleton<TrackingAccumulator>.Exists ) {
			if ( source == null ) {
				if ( m_TrackingTriggerMidiId == null ) {
					m_TrackingTriggerMidiId = "trigger_midi" + m_ObjectType;
				}
				TrackingAccumulator.Accumulation accumulation = Singleton<TrackingAccumulator>.Instance.GetAccumulation( m_TrackingTriggerMidiId, "trigger_midi" );
				accumulation.m_String1 = m_ObjectType;
				++(accumulation.m_Int2);
			} else {
				if ( m_TrackingTriggerPulseId == null ) {
					m_TrackingTriggerPulseId = "trigger_pulse" + m_ObjectType;
				}
				TrackingAccumulator.Accumulation accumulation = Singleton<TrackingAccumulator>.Instance.GetAccumulation( m_TrackingTriggerPulseId, "trigger_pulse" );
				accumulation.m_String1 = m_ObjectType;
				++(accumulation.m_Int2);
			}
		}

		MusicPulseResponse[] responses = Responses;
		for ( int c = responses.Length, i = 0; i < c; ++i ) {
			MusicPulseResponse response = responses[ i ];
			if ( response != null && response.isActiveAndEnabled ) {
				response.OnTrigger( source, note );
			}
		}

	}
	public void PreTrigger( MusicPulseSource source, int note, bool triggerEvent )
	{
		if ( !enabled ) {
			return;	
		}

		if ( triggerEvent ) {
			m_PrePulse.Signal();
			// Posts an event named after ObjectName first; if that post returns false, it falls
			// back to the plain m_ObjectType name.
			if ( !Singleton<GhostMusicSync>.Instance.PostEvent( false, ObjectName, gameObject , -1, -1, false ) ) {
				Singleton<GhostMusicSync>.Instance.PostEvent( false, m_ObjectType, gameObject , -1, -1, false );
			}
		}

		MusicPulseResponse[] responses = Responses;
		for ( int c = responses.Length, i = 0; i < c; ++i ) {
			MusicPulseResponse response = responses[ i ];
			if ( response != null && response.isActiveAndEnabled ) {
				response.OnPreTrigger( source, note );
			}
		}
		
	}

	Vector3 m_AddedPosition;
	string m_TrackingTriggerPulseId;
	string m_TrackingTriggerMidiId;

	/// <summary>
	/// A MovableOverride on a parent replaces the inspector's m_Movable value before OnEnable
	/// registers the responder and decides whether to start the grid coroutine.
	/// </summary>
	void Awake()
	{
		if ( BootLoader.Booted ) {
			MovableOverride _override = GetComponentInParent<MovableOverride>();
			if ( _override != null ) {
				m_Movable = _override.m_MakeChildren == MovableOverride.Type.Movable;
			}
		}
	}

	void OnEnable()
	{
		if ( BootLoader.Booted ) {
			AddResponder( this );
		}
	}

	void OnDisable()
	{
		RemoveResponder( this );
	}

	GameEvent m_PrePulse = new GameEvent();
	GameEvent m_Pulse = new GameEvent();
}
