/*
 * Game state that, once started after boot, immediately queues a change to m_NewSection with the
 * "next" event.
 */
using UnityEngine;

namespace Discord
{
	public class SectionChangeState : GameState
	{
		public string m_NewSection;

		// Functions

		public override void OnBoot()
		{
			SetAsTriggeredByFinish();
		}
		
		private void OnEnable()
		{
			if ( BootLoader.Booted == true )
			{
				FinishAndChangeSection( m_NewSection );
			}
		}
	}
}
