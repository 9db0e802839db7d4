/*
 * A singleton event bus for game flow. Components register callbacks under an event name, and
 * SignalEvent or SignalMessage calls every callback stored under that name, passing either an
 * Object context or a string. Each name maps to one GameFlowListener, created on first
 * registration. It keeps a linked list of nodes that record owner and delegate for removal, plus
 * multicast delegates that are invoked on dispatch. Event and message callbacks for the same name
 * share one listener but sit in separate delegates, so a signal reaches only its own kind. The
 * same singleton holds a set of progress-marker strings that GameFlowController tests as state
 * dependencies, and registration and marker calls do nothing when the singleton does not exist.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;
using UnityEngine.Animations;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace Discord
{
	public class GameFlow : DiscordSystem<GameFlow>
	{
		/// <summary>
		/// Plain string markers; HasAllProgressMarkers takes a whole set so a state's dependencies
		/// can be tested in one call.
		/// </summary>
		private StringValueSet m_ProgressMarkers = new StringValueSet();
		/// <summary>
		/// Keyed by event name. GetListener creates an entry, and nothing here removes it, even
		/// after StopListening empties its callbacks.
		/// </summary>
		private ValueDictionary<GameFlowListener> m_Listeners = new ValueDictionary<GameFlowListener>();

		// Functions

		public GameFlow()
		{
		}

		public virtual void Init( Scene gameDefinitionScene, BootLoader boot )
		{
		}

		public virtual void Boot()
		{
		}

		/// <summary>
		/// The default passes requireReceiver false, so an event name nobody registered returns
		/// false instead of throwing.
		/// </summary>
		protected virtual bool HandleEvent( string ev, Object context )
		{
			return ( StandardEventHandler( ev, context, false ) );
		}

		protected virtual bool HandleMessage( string ev, string message )
		{
			return ( StandardMessageHandler( ev, message, false ) );
		}

		/// <summary>
		/// Returns true whenever a listener object exists for the name, even if every callback in
		/// it has since been removed.
		/// </summary>
		public static bool SignalEvent( string ev, Object context = null )
		{
			return ( Instance.HandleEvent( ev, context ) );
		}

		public static bool SignalMessage( string ev, string message )
		{
			return( Instance.HandleMessage( ev, message ) );
		}

		public static void ListenForEvent( string ev, MonoBehaviour owner, ObjectDelegate call )
		{
			if ( Exists == true )
			{
				Instance.GetListener( ev ).Add( ev, owner, call );
			}
		}

		public static void ListenForMessage( string ev, MonoBehaviour owner, StringDelegate call )
		{
			if ( Exists == true )
			{
				Instance.GetListener( ev ).Add( ev, owner, call );
			}
		}

		/// <summary>
		/// Visits every event name because one owner may have registered under several; each
		/// listener drops all nodes whose owner matches.
		/// </summary>
		public static void StopListening( MonoBehaviour listener )
		{
			if ( Exists == true )
			{
				GameFlow flow = Instance;

				foreach ( KeyValuePair<string, GameFlowListener> pair in flow.m_Listeners.Data )
				{
					pair.Value.Remove( listener );
				}
			}
		}

		public static void AddProgressMarker( string marker )
		{
			if ( Exists == true )
			{
				Instance.m_ProgressMarkers.Add( marker );
			}
		}

		public static void RemoveProgressMarker( string marker )
		{
			if ( Exists == true )
			{
				Instance.m_ProgressMarkers.Remove( marker );
			}
		}

		public static bool HasProgressMarker( string marker )
		{
			if ( Exists == true )
			{
				return ( Instance.m_ProgressMarkers.Contains( marker ) );
			}
			else
			{
				return ( false );
			}
		}

		public static bool HasAllProgressMarkers( StringValueSet markers )
		{
			if ( Exists == true )
			{
				return ( Instance.m_ProgressMarkers.Contains( markers ) );
			}
			else
			{
				return ( false );
			}
		}

		// Helpers 

		private GameFlowListener GetListener( string ev )
		{
			// The null check relies on the indexer yielding null for a name that has not been
			// stored yet.
			GameFlowListener listener = m_Listeners[ ev ];
			if ( listener == null )
			{
				listener = new GameFlowListener();
				m_Listeners[ ev ] = listener;
			}

			return ( listener );
		}

		protected bool StandardEventHandler( string ev, Object context, bool requireReceiver = false )
		{
			GameFlowListener listener = m_Listeners[ ev ];
			if ( listener != null )
			{
				listener.Execute( context );
				return ( true );
			}
			else
			{
				// With requireReceiver true, an unregistered name is treated as an error rather
				// than ignored.
				if ( requireReceiver == true )
				{
					throw new InvalidOperationException( "Unhandled game flow event : " + ev );
				}
				else
				{
					return ( false );
				}
			}
		}

		protected bool StandardMessageHandler( string ev, string message, bool requireReceiver = false )
		{
			GameFlowListener listener = m_Listeners[ ev ];
			if ( listener != null )
			{
				listener.Execute( message );
				return ( true );
			}
			else
			{
				if ( requireReceiver == true )
				{
					throw new InvalidOperationException( "Unhandled game flow event : " + ev );
				}
				else
				{
					return ( false );
				}
			}
		}
	}

	/// <summary>
	/// One registration. GameFlowListener.Add sets only one of m_Call and m_MessageCall, and
	/// m_Owner is what Remove matches on.
	/// </summary>
	public class GameFlowListenerNode : DListNode<GameFlowListenerNode>
	{
		public ObjectDelegate m_Call;
		public StringDelegate m_MessageCall;
		public MonoBehaviour m_Owner;
		public string m_EventName;

		// Functions

		public GameFlowListenerNode()
		{
		}

		/// <summary>
		/// Drops the delegate and owner references so an unlinked node keeps no component alive.
		/// </summary>
		public void Clear()
		{
			m_Owner = null;
			m_Call = null;
			m_MessageCall = null;
		}
	}

	public class GameFlowListener
	{
		/// <summary>
		/// Kept in step with the two multicast delegates: each node added here also has its call
		/// combined into one of them, and Remove subtracts it again.
		/// </summary>
		private DList<GameFlowListenerNode> m_Items = new DList<GameFlowListenerNode>();

		private ObjectDelegate m_AllCalls;
		private StringDelegate m_AllMessageCalls;

		// Properties

		public int Count
		{
			get
			{
				return ( m_Items.Count );
			}
		}

		// Functions

		public GameFlowListener()
		{
		}

		public void Add( string ev, MonoBehaviour owner, ObjectDelegate call )
		{
			bool exists = false;
			
			// The duplicate check uses delegate equality, so the same method on the same target is
			// added once per event; a second owner passed for it is ignored.
			GameFlowListenerNode curr = m_Items.Root;
			while ( ( curr != null ) && ( exists == false ) )
			{
				if ( curr.m_Call == call )
				{
					exists = true;
				}
				else
				{
					curr = curr.Next;
				}
			}
			
			if ( exists == false )
			{
				GameFlowListenerNode node = new GameFlowListenerNode();
				node.m_Call = call;
				node.m_Owner = owner;
				node.m_EventName = ev;
				
				m_Items.InsertAtEnd( node );
				
				// Multicast delegates run in the order they were combined, so callbacks fire in
				// registration order.
				m_AllCalls +=  call;
			}
		}

		public void Add( string ev, MonoBehaviour owner, StringDelegate call )
		{
			bool exists = false;
			
			GameFlowListenerNode curr = m_Items.Root;
			while ( ( curr != null ) && ( exists == false ) )
			{
				if ( curr.m_MessageCall == call )
				{
					exists = true;
				}
				else
				{
					curr = curr.Next;
				}
			}
			
			if ( exists == false )
			{
				GameFlowListenerNode node = new GameFlowListenerNode();
				node.m_MessageCall = call;
				node.m_Owner = owner;
				node.m_EventName = ev;
				
				m_Items.InsertAtEnd( node );
				
				m_AllMessageCalls +=  call;
			}
		}

		public void Remove( MonoBehaviour owner )
		{
			GameFlowListenerNode curr = m_Items.Root;
			GameFlowListenerNode next = null;
			while ( curr != null )
			{
				// Next is read before the node may be unlinked, so the walk can continue past a
				// removed node.
				next = curr.Next;
				
				if ( curr.m_Owner == owner )
				{
					if ( curr.m_Call != null )
					{
						// Subtraction removes the last matching entry of the multicast; Add
						// rejects duplicates, so there is only one.
						m_AllCalls -= curr.m_Call;
					}
					if ( curr.m_MessageCall != null )
					{
						m_AllMessageCalls -= curr.m_MessageCall;
					}
					curr.Clear();
					curr.Remove();
				}
				
				curr = next;
			}
		}

		public void Clear()
		{
			// Each pass unlinks the current root, so the loop depends on node.Remove lowering
			// Count.
			while ( m_Items.Count > 0 )
			{
				GameFlowListenerNode node = m_Items.Root;
				node.Clear();
				node.Remove();
			}
			m_AllCalls = null;
		}

		public void Execute( Object context )
		{
			if ( m_AllCalls != null )
			{
				// If one callback throws, the callbacks combined after it do not run.
				m_AllCalls( context );
			}
		}

		public void Execute( string message )
		{
			if ( m_AllMessageCalls != null )
			{
				m_AllMessageCalls( message );
			}
		}
	}
}
