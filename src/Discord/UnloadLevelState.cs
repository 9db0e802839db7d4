/*
 * Game state that, when started after boot, opens the configured menu prefab and finishes when a
 * "MenuEnded" game flow event is signalled.
 */
using UnityEngine;

namespace Discord
{
	public class UnloadLevelState : GameState
	{
		public GameObject m_MenuPrefab;
		public MenuOpenBehavior m_OpenBehaviour;

		// Functions

		public override void OnBoot()
		{
			SetAsTriggeredByFinish();
		}
		
		private void OnEnable()
		{
			if ( BootLoader.Booted == true )
			{
				ListenForEvent( "MenuEnded", Finish );
				MenuManager.OpenMenu( m_MenuPrefab, m_OpenBehaviour );
			}
		}
	}
}
