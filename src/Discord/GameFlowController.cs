/*
 * Drives a game as a set of GameState components grouped into named sections. Init gathers every
 * GameState under the boot loader and in each root of the game definition scene, disabling each
 * one and calling OnBoot. Boot then queues a change to the start or quick-boot section. Static
 * requests such as FinishState and TriggerSectionChange only queue pooled GameFlowEvent records,
 * and Update handles them in order once per frame. A section change resets which states may run; a
 * state trigger enables the first candidate that matches on triggers, section and progress-marker
 * dependencies and accepts the event, then completes the state that asked.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Discord
{
	[AddComponentMenu("Discord/Game Flow Controller")]
	public class GameFlowController : GameFlow
	{
		public string m_StartSection = "start";
		public string m_QuickBootSection = "quickBoot";
	
		/// <summary>
		/// Filled by Init; both handlers iterate it, so events must not be handled before Init has
		/// run.
		/// </summary>
		private List<GameState> m_States;

		/// <summary>
		/// Requests made while Update is handling events land here and wait for the next frame.
		/// </summary>
		private DList<GameFlowEvent> m_PendingEvents = new DList<GameFlowEvent>();
		private DList<GameFlowEvent> m_HandlingEvents = new DList<GameFlowEvent>();

		private DPool<GameFlowEvent> m_EventPool = new DPool<GameFlowEvent>();

		/// <summary>
		/// Starts as "none" so the first real section change differs from it and runs.
		/// </summary>
		private string m_CurrentSection = "none";

		// Properties

		private static GameFlowController DerivedInstance
		{
			get
			{
				return ( Instance as GameFlowController );
			}
		}

		// Functions

		public GameFlowController() : base()
		{
		}

		public static void FinishState()
		{
			// No source is given, so no state is marked completed when a successor starts.
			DerivedInstance.InternalAddPendingEvent( GameFlowEvent.EventType.StateTrigger, "next", string.Empty, null );
		}

		public static void TriggerState( GameState src, string ev )
		{
			DerivedInstance.InternalAddPendingEvent( GameFlowEvent.EventType.StateTrigger, ev, string.Empty, src );
		}

		public static void TriggerSectionChange( string section, string ev )
		{
			DerivedInstance.InternalAddPendingEvent( GameFlowEvent.EventType.SectionTrigger, ev, section, null );
		}

		public static void FinishAndGotoSection( string nextSection )
		{
			DerivedInstance.InternalAddPendingEvent( GameFlowEvent.EventType.SectionTrigger, "next", nextSection, null );
		}

		private void InternalAddPendingEvent( GameFlowEvent.EventType type, string ev, string section, GameState src )
		{
			// Update clears m_Source before pushing an event back, so a recycled event never keeps
			// a state reference.
			GameFlowEvent node = m_EventPool.Pop();
			node.m_Event = ev;
			node.m_Section = section;
			node.m_Type = type;
			node.m_Source = src;
			
			m_PendingEvents.InsertAtEnd( node );
		}

		private void HandleSectionChange( string section, string ev )
		{
			// Requesting the current section again does nothing, including its trigger.
			if ( section.Equals( m_CurrentSection ) == false )
			{
				int numStates = m_States.Count;
				GameState state = null;
				for ( int i = 0; i < numStates; ++i )
				{
					state = m_States[ i ];
					if ( state.IsInSection( section ) )
					{
						// States in the new section become eligible but stay disabled until a
						// trigger starts them. All others are completed, and the Completed setter
						// also drops their GameFlow listeners.
						state.Completed = false;
					}
					else
					{
						state.Completed = true;
						state.enabled = false;
					}
				}

				m_CurrentSection = section;
				// The new section's first state starts by the same path with no source. For
				// example, Boot's "next" into "start" considers every "start" state listing
				// "next".
				HandleStateTrigger( null, ev );
			}
		}

		private void HandleStateTrigger( GameState src, string ev )
		{
			int numStates = m_States.Count;

			GameState state = null;
			// Pop order comes from GameState.CompareTo, which ranks by m_StartPriority.
			PriorityQueue<GameState> states = new PriorityQueue<GameState>();
			for ( int i = 0; i < numStates; ++i )
			{
				state = m_States[ i ];
				if ( ( state != src ) && ( state.Completed == false ) )
				{
					if ( ( state.IsInSection( m_CurrentSection ) == true ) && ( state.m_Triggers.Contains( ev ) == true ) && ( GameFlow.HasAllProgressMarkers( state.m_Dependencies ) == true ) )
					{
						// Concurrent states start at once, without competing and without
						// completing the source.
						if ( state.m_RunConcurrently == true )
						{
							state.enabled = true;
						}
						else
						{
							states.Add( state );
						}
					}
				}
			}

			while ( states.Count > 0 )
			{
				state = states.Pop();
				// A candidate may refuse in HandleStartTrigger, and the next one is tried; if all
				// refuse, the source stays enabled and uncompleted.
				if ( state.HandleStartTrigger( ev ) == true )
				{
					state.enabled = true;
					if ( src != null )
					{
						src.Completed = true;
						src.enabled = false;
					}

					// At most one non-concurrent state starts per trigger.
					return;
				}
			}
		}

		public override void Boot()
		{
			if ( LaunchController.QuickBoot == true )
			{
				TriggerSectionChange( m_QuickBootSection, "next" );
			}
			else
			{
				TriggerSectionChange( m_StartSection, "next" );
			}
		}

		public override void Init( UnityEngine.SceneManagement.Scene gameDefinitionScene, BootLoader boot )
		{
			// Get state list

			GameState[] states = boot.GetComponentsInChildren<GameState>( true );
			// States under the boot loader come first, then those in the game definition scene in
			// root order; passing true includes inactive objects.
			m_States = new List<GameState>();
			int numStates = states.Length;
			for ( int i = 0; i < numStates; ++i )
			{
				// Each state starts disabled, and OnBoot lets it add its own triggers, such as
				// "next" through SetAsTriggeredByFinish.
				states[ i ].enabled = false;
				states[ i ].OnBoot();
				m_States.Add( states[ i ] );
			}

			GameObject[] rootObjects = gameDefinitionScene.GetRootGameObjects();
			for ( int i = 0, numRoots = rootObjects.Length; i < numRoots; ++i )
			{
				GameObject rootObj = rootObjects[ i ];

				states = rootObj.GetComponentsInChildren<GameState>( true );
				numStates = states.Length;
				for ( int j = 0; j < numStates; ++j )
				{
					states[ j ].enabled = false;
					states[ j ].OnBoot();
					m_States.Add( states[ j ] );
				}
			}
		}

		private void Update()
		{
			if ( m_PendingEvents.Count > 0 )
			{
				m_HandlingEvents.AppendAtEnd( m_PendingEvents );

				GameFlowEvent curr = m_HandlingEvents.Root;
				while ( curr != null )
				{
					switch ( curr.m_Type )
					{
					case GameFlowEvent.EventType.StateTrigger:
						{
							HandleStateTrigger( curr.m_Source, curr.m_Event );
						}
						break;

					case GameFlowEvent.EventType.SectionTrigger:
						{
							HandleSectionChange( curr.m_Section, curr.m_Event );
						}
						break;
					}

					curr.m_Source = null;
					m_EventPool.Push( curr );
					// Root is reread after each event, so the loop relies on Push taking the event
					// off the handling list.
					curr = m_HandlingEvents.Root;
				}
			}
		}
	}

	/// <summary>
	/// Pooled queue entry. m_Section is read only for SectionTrigger events, and m_Source only for
	/// StateTrigger events.
	/// </summary>
	public class GameFlowEvent : DListNode<GameFlowEvent>
	{
		public enum EventType
		{
			StateTrigger = 0,
			SectionTrigger,
		}

		public string m_Event;
		public string m_Section;
		public EventType m_Type;
		public GameState m_Source;
	}
}
