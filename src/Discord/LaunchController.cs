/*
 * Runs queued launch commands as a coroutine on the singleton instance, one Execute per frame, and
 * fires the accumulated completion callbacks when the queue empties. Quick-boot scene loads from
 * Init are placed ahead of the ordinary commands when a run starts. Finished commands go to a
 * completed list, which ResetLaunchCommands appends back and rearms so the same sequence can run
 * again. Most static members do nothing, or return false or null, when no instance exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics; //for the stopwatch timer
using System.Collections.Generic;
using Discord.Launch;

namespace Discord
{
	public class LaunchController : DiscordSystem<LaunchController>
	{
		private bool m_HandlingLaunchCommands = false;
		private VoidDelegate m_CallWhenDone;

		DList<LaunchCommand> m_QuickBootCommands = new DList<LaunchCommand>();
		bool m_IsQuickBoot;

		DList<LaunchCommand> m_LaunchCommands = new DList<LaunchCommand>();
		DList<LaunchCommand> m_CompletedCommands = new DList<LaunchCommand>();

		//given a list of quickboot scenes, load them and the basic system, indicate if this is quick boot,
		//and set up corresponding load commands
		public void Init(List<string> quickBootScenes)
		{
			m_IsQuickBoot = false;
			foreach (string scene in quickBootScenes)
			{
				// Quick-boot scenes load non-additively and become active; the flag ends true only
				// if the list is non-empty, and a null list throws.
				Singleton<LaunchController>.Instance.m_QuickBootCommands.InsertAtEnd(new LoadScene(scene, true, false));
				m_IsQuickBoot = true;
			}
		}

		public static bool QuickBoot
		{
			get
			{
				if (Singleton<LaunchController>.Exists)
				{
					return Singleton<LaunchController>.Instance.m_IsQuickBoot;
				}

				return false;
			}
		}

		public static DList<LaunchCommand> LaunchCommands
		{
			get
			{
				return Singleton<LaunchController>.Exists ? Singleton<LaunchController>.Instance.m_LaunchCommands : null;
			}
		}

		public static DList<LaunchCommand> QuickBootCommands
		{
			get
			{
				return Singleton<LaunchController>.Exists ? Singleton<LaunchController>.Instance.m_QuickBootCommands : null;
			}
		}

		public static void ClearLaunchCommands()
		{
			if(Singleton<LaunchController>.Exists)
			{
				// Resetting first returns completed commands to the list, so they are cleared and
				// removed as well.
				ResetLaunchCommands();
				LaunchCommand launchCommand = Singleton<LaunchController>.Instance.m_LaunchCommands.Root;
				while(launchCommand != null)
				{
					launchCommand.Clear();
					launchCommand.Remove();   //this calls us back to remove it from the dlist too
					launchCommand = Singleton<LaunchController>.Instance.m_LaunchCommands.Root;
				}
			}
		}

		public static void ResetLaunchCommands()
		{
			if (Singleton<LaunchController>.Exists)
			{
				Singleton<LaunchController>.Instance.m_LaunchCommands.AppendAtEnd(Singleton<LaunchController>.Instance.m_CompletedCommands);
				for (LaunchCommand comm = Singleton<LaunchController>.Instance.m_LaunchCommands.Root; comm != null; comm = comm.Next)
				{
					comm.Reset();
				}
			}
		}

		public static void InsertLaunchCommand(LaunchCommand comm)
		{
			if (comm == null)
			{
				throw new ArgumentNullException("Attempted to add null command");
			}

			// Without an instance the command is dropped silently, though a null command still
			// throws first.
			if (Singleton<LaunchController>.Exists)
			{
				Singleton<LaunchController>.Instance.m_LaunchCommands.InsertAtStart(comm);
			}
		}

		public static void AddLaunchCommand(LaunchCommand comm)
		{
			if (comm == null)
			{
				throw new ArgumentNullException("Attempted to add null command");
			}

			if (Singleton<LaunchController>.Exists)
			{
				Singleton<LaunchController>.Instance.m_LaunchCommands.InsertAtEnd(comm);
			}
		}

		public static void ExecuteLaunchCommands(VoidDelegate callWhenDone)
		{
			if (Singleton<LaunchController>.Exists)
			{
				Singleton<LaunchController>.Instance.ExecuteLaunchCommandsInternal(callWhenDone);
			}
		}

		public void ExecuteLaunchCommandsInternal(VoidDelegate callWhenDone)
		{
			if (callWhenDone != null)
			{
				// Callbacks accumulate across calls; a call made during a run only adds its
				// callback, and all of them fire together at the end.
				m_CallWhenDone += callWhenDone;
			}

			if (!m_HandlingLaunchCommands)
			{
				// Quick-boot commands are placed only when a new run starts, ahead of any queued
				// commands.
				m_LaunchCommands.AppendAtStart(m_QuickBootCommands);

				m_HandlingLaunchCommands = true;
				StartCoroutine(HandleLaunchCommands());
			}
		}

		private IEnumerator HandleLaunchCommands()
		{
			//Spread across multiple frames, so use a while loop
			Stopwatch timer = new Stopwatch();

			// One sixtieth of a second in Stopwatch ticks; at a Frequency of 10,000,000 that is
			// 166,666.
			long tickLimit = Stopwatch.Frequency / 60;

			while (m_LaunchCommands.Count > 0)
			{
				timer.Reset();
				timer.Start();
				long tickStart = timer.ElapsedTicks;
				long currTick = tickStart;

				//Split up by frame
				while (m_LaunchCommands.Count > 0 && (currTick - tickStart) < tickLimit)
				{
					LaunchCommand comm = m_LaunchCommands.Root;
					comm.Execute();

					//Remove them from the list when they are done, caller can handle "resetting" if desired
					if (comm.Finished)
					{
						m_CompletedCommands.InsertAtEnd(comm);
					}

					currTick = timer.ElapsedTicks;
					// Yielding after every Execute gives each step its own frame; the timer keeps
					// running across yields, so the inner loop ends after 1/60 s of wall time and
					// the outer loop restarts it.
					yield return null;
				}
			}

			// Cleared before the call so a callback can queue commands and start the next run.
			VoidDelegate callWhenDone = m_CallWhenDone;
			m_CallWhenDone = null;
			m_HandlingLaunchCommands = false;

			if (callWhenDone != null)
			{
				callWhenDone();
			}
		}
	}
}
