/*
 * Runs queued build jobs in order within a time budget. DoSomeJobs keeps calling the front job and
 * removes it only once it reports finished, so an unfinished job runs again next. Jobs added
 * during a run join the end of the queue. Complete then raises the registered callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	/// <summary>
	/// Nested prefab builder.
	/// Processes actions that need to be queued with NestedPrefabBase.
	/// </summary>
	public class NestedPrefabBuilder
	{
		VoidDelegate m_OnBuildComplete = null;

		DList<NestedPrefabJob> m_Jobs = new DList<NestedPrefabJob>();
		System.Diagnostics.Stopwatch m_Timer = new System.Diagnostics.Stopwatch();

		public int JobCount
		{
			get { return m_Jobs.Count; }
		}

		public void CallOnBuildComplete( VoidDelegate call )
		{
			// Removing before adding keeps one registration per delegate, so repeated calls don't
			// make it fire twice.
			m_OnBuildComplete -= call;
			m_OnBuildComplete += call;
		}

		public void Complete()
		{
			if (m_OnBuildComplete != null)
				m_OnBuildComplete();
		}

		public void AddJob( JobDelegate call )
		{
			NestedPrefabJob job = new NestedPrefabJob();
			job.Init( call, this );
			lock (m_Jobs)
			{
				m_Jobs.InsertAtEnd( job );
			}
		}

		public bool DoSomeJobs( int timeLimitMs )
		{
			// Converts milliseconds to stopwatch ticks: with 10,000,000 ticks a second, 20 ms
			// gives 200,000.
			long tickLimit = System.Diagnostics.Stopwatch.Frequency / 1000 * timeLimitMs;
			
			m_Timer.Reset();
			m_Timer.Start();
			
			long tickStart = m_Timer.ElapsedTicks;
			
			bool doNextJob = true;
			while (doNextJob)
			{
				NestedPrefabJob job;
				
				lock (m_Jobs)
				{
					job = m_Jobs.Root;
				}
				
				if (job != null)
				{
					job.Invoke();
					
					long tickNow = m_Timer.ElapsedTicks;
					// The budget is checked only after a job returns, so one long job can overrun
					// it.
					if (tickNow - tickStart >= tickLimit)
					{
						doNextJob = false;
					}
					if (job.Finished)
					{
						lock (m_Jobs)
						{
							job.Remove();
							job.Clear();
						}
					}
				}
				else
				{
					doNextJob = false;
				}
			}
			
			int jobs = 0;
			lock (m_Jobs)
			{
				jobs = m_Jobs.Count;
			}
			return jobs > 0;
		}
	}
}
