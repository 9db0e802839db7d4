/*
 * Base component for one step of game flow that GameFlowController starts and stops. Its sections,
 * triggers and progress-marker dependencies decide when the controller may enable it, and
 * m_StartPriority, set in the editor from sibling order, ranks competing candidates. A state stays
 * disabled until started. Finish or a section change only queues a request; when the controller
 * starts a successor from a state's trigger, it marks that state completed and disabled.
 */
using UnityEngine;

namespace Discord
{
	[AddComponentMenu("")]
	public class GameState : GameFlowMonoBehaviour, System.IComparable<GameState>
	{
		[HideInInspector]
		public int m_StartPriority;
		[HideInInspector]
		public bool m_RunConcurrently;

		// Description of game state
		[HideInInspector]
		public string m_StateName = "Unknown";
		[HideInInspector]
		public StringValueSet m_Sections = new StringValueSet();

		// Events
		[HideInInspector]
		public StringValueSet m_Triggers = new StringValueSet();
		[HideInInspector]
		public StringValueSet m_Dependencies = new StringValueSet();

		// Execution
		private bool m_Completed = true;

		// Properties

		public bool Completed
		{
			get
			{
				return ( m_Completed );
			}
			// Setting true also removes every GameFlow callback this state owns; assigning the
			// current value does nothing.
			set
			{
				if ( m_Completed != value )
				{
					m_Completed = value;
					if ( m_Completed == true )
					{
						GameFlow.StopListening( this );
					}
				}
			}
		}

		// Functions

	    private void Awake()
		{
			// Keeps the state off until the controller enables it, whatever the scene saved.
			enabled = false;
		}

		public bool IsInSection( string test )
		{
			// When the editor recorded no section, the nearest GameSectionHelper above supplies
			// one on first use, and it is kept from then on.
			if ( m_Sections.Count == 0 )
			{
				// Get section from parent
	            GameSectionHelper section = GetComponentInParent<GameSectionHelper>();
	            if ( section )
	            {
	                m_Sections.Add( section.m_SectionName );
	            }
			}

			return ( m_Sections.Contains( test ) );
		}

		public void AddTrigger( string value )
		{
			m_Triggers.Add( value );
		}

		public void SetAsTriggeredByFinish()
		{
			m_Triggers.Add( "next" );
		}

		public void TriggerState( string ev )
		{
			GameFlowController.TriggerState( this, ev );
		}

		/// <summary>
		/// The context is ignored; the Object parameter matches how ObjectDelegate callbacks
		/// receive the event context.
		/// </summary>
		public void Finish( Object context = null )
		{
			TriggerState( "next" );
		}

		public void FinishAndChangeSection( string newSection )
		{
			TriggerSectionChange( newSection, "next" );
		}

		public void TriggerSectionChange( string gameSection, string ev )
		{
			GameFlowController.TriggerSectionChange( gameSection, ev );
		}

		public virtual void OnBoot()
		{
		}

		/// <summary>
		/// An override can return false to refuse a start, and the controller then tries the next
		/// candidate.
		/// </summary>
		public virtual bool HandleStartTrigger( string ev )
		{
			return( true );
		}

	    public int CompareTo( GameState obj )
	    {
			// Returns 1 when the other state has the higher priority and -1 otherwise, equal
			// priorities included; 0 only for null.
			if ( obj != null )
			{
				if ( obj.m_StartPriority > m_StartPriority )
				{
					return ( 1 );
				}
				else
				{
					return ( -1 );
				}
			}
			else
			{
				return ( 0 );
			}
	    }

		private void OnValidate()
		{
			// Sibling index 3 gives priority 30.
			m_StartPriority = transform.GetSiblingIndex() * 10;

            GameSectionHelper section = GetComponentInParent<GameSectionHelper>();
            if ( section && !m_Sections.Contains( section.m_SectionName ) )
            {
                m_Sections.Add( section.m_SectionName );
            }

			if ( m_StateName == "Unknown" )
			{
				m_StateName = gameObject.name;
			}
		}
	}
}
