/*
 * Launch command that runs a stored callback and reports itself finished straight away, inside
 * Start.
 */
using UnityEngine;

namespace Discord.Launch
{
	public class CallFunction : LaunchCommand
	{
		private VoidDelegate m_Call;
		
		// Functions

		public CallFunction( VoidDelegate call ) : base()
		{
			m_Call = call;
		}

		public override void Clear()
		{
			m_Call = null;
		}

		public override void Start()
		{
			m_Call();
			Finish();
		}
	}
}
