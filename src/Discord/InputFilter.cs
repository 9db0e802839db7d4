/*
 * Decides from two string sets whether a named filter is currently active. When the exclusive set
 * has entries, only those names pass; otherwise every name passes unless it is blocked. Each add,
 * remove, block or unblock call first rebuilds the m_Active summary string and then invokes the
 * registered change callbacks. Listeners therefore see the updated text.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

namespace Discord
{
	[System.Serializable]
	public class InputFilter
	{
		VoidDelegate m_CallOnChange;
		public StringSet m_BlockedFilters = new StringSet();
		public StringSet m_ExclusiveFilters = new StringSet();
		public string m_Active = string.Empty;

		public InputFilter() { }

		public void ListenForChange( VoidDelegate call )
		{
			// Removing first keeps a delegate from being registered twice when it is passed in
			// again.
			m_CallOnChange -= call;
			m_CallOnChange += call;
		}

		public void StopListeningForChange( VoidDelegate call )
		{
			m_CallOnChange -= call;
		}

		public void InvokeChangeCalls()
		{
			m_CallOnChange?.Invoke( );
		}

		public bool IsActiveFilter( string singleItem )
		{
			// Exclusive mode takes precedence and ignores the blocked set entirely. A blank name
			// passes here only if the exclusive set contains it.
			if ( m_ExclusiveFilters.Count > 0 )
			{
				return m_ExclusiveFilters.Contains( singleItem );
			}

			if ( string.IsNullOrEmpty( singleItem ) ) return true; // blank is always true.

			if (m_BlockedFilters.Contains( singleItem ) )
			{
				return false;
			}

			return true;
		}

		public bool IsActiveFilter( StringSet test )
		{
			if ( m_ExclusiveFilters.Count > 0 )
			{
				// Passes if the test set shares any name with the exclusive set. The blocked set
				// is consulted only when there are no exclusive filters.
				return m_ExclusiveFilters.Intersects( test );
			}
			else if (m_BlockedFilters.Intersects( test ) )
			{
				return false;
			}
			return true;
		}

		private void RebuildSummaryText()
		{
			if ( m_ExclusiveFilters.Count > 0 )
			{
				// The prefix marks exclusive mode. Otherwise the summary lists only the blocked
				// names.
				m_Active = "Exclusive : " + m_ExclusiveFilters.ToString();
			}
			else
			{
				m_Active = m_BlockedFilters.ToString();
			}
		}

		public void AddExclusiveFilter( string filterName )
		{
			m_ExclusiveFilters.Add( filterName );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void AddExclusiveFilter( StringSet filterNames )
		{
			m_ExclusiveFilters.Add( filterNames );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void RemoveExclusiveFilter( string filterName )
		{
			m_ExclusiveFilters.Remove( filterName );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void RemoveExclusiveFilter( StringSet filterNames )
		{
			m_ExclusiveFilters.Remove( filterNames );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void BlockFilter( StringSet filterNames )
		{
			m_BlockedFilters.Add( filterNames );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void BlockFilter( string singleItem )
		{
			m_BlockedFilters.Add( singleItem );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void UnblockFilter( StringSet filterNames )
		{
			m_BlockedFilters.Remove( filterNames );
			RebuildSummaryText();
			InvokeChangeCalls();
		}

		public void UnblockFilter( string filterName )
		{
			m_BlockedFilters.Remove( filterName );
			RebuildSummaryText();
			InvokeChangeCalls();
		}
	}
}
