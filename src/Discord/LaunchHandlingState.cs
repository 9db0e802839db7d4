/*
 * Game state triggered by "next" that, once started after boot, runs the launch commands queued
 * with LaunchController and finishes when they report completion.
 */
using UnityEngine;

namespace Discord
{
	public class LaunchHandlingState : GameState
	{
		// Functions

		public override void OnBoot()
		{
			SetAsTriggeredByFinish();
		}

		private void OnEnable()
		{
			if ( BootLoader.Booted == true )
			{
				LaunchController.ExecuteLaunchCommands( OnCommandsComplete );
			}
		}

		private void OnCommandsComplete()
		{
			Finish();
		}
	}
}
