/*
 * Game state that opens a menu prefab when started after boot and finishes when a "MenuEnded" game
 * flow event is signalled.
 */
using UnityEngine;

namespace Discord
{
	public class OpenMenuState : GameState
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
				// The listener is added before the menu opens, so an end signalled during OpenMenu
				// is still caught.
				ListenForEvent( "MenuEnded", Finish );
				MenuManager.OpenMenu( m_MenuPrefab, m_OpenBehaviour );
			}
		}
	}
}
