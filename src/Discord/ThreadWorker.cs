using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Thread worker, executes repeating calls on a separated thread
	/// </summary>
	/// 
	public class ThreadWorker
	{
		private AutoResetEvent m_FrameSync = null;
		private Thread m_UpdateThread = null;
		private ThreadHandler m_Handler = null;
		private DList<ThreadUpdateNode> m_PendingSet = null;
		private DList<ThreadUpdateNode> m_WorkingSet = null;
		private HashSet<int> m_Blockers = null;
		private bool m_ExpectingExit = false;
		private long m_CPUTimeTicks = 0;
		private float m_PendingWorkloadMs = 0;
		private float m_WorkloadEstimateMs = 0;
		private SmoothFloat m_AvgCPUTimeMs = null;

		/// <summary>
		/// Accumulated CPU consumption, the more the cool-er
		/// </summary>
		/// 
		public float TotalWorkloadMs
		{
			get
			{
				return (m_WorkloadEstimateMs + m_PendingWorkloadMs);
			}
		}

		/// <summary>
		/// Get the thread handler
		/// </summary>
		/// 
		public ThreadHandler Handler
		{
			get
			{
				return m_Handler;
			}
		}

		/// <summary>
		/// Called to start this thread
		/// </summary>
		/// 
		public void Start(ThreadHandler handler)
		{
			m_Handler = handler;
			m_AvgCPUTimeMs = new SmoothFloat(2.0f);
			m_FrameSync = new AutoResetEvent(false);
			m_WorkingSet = new DList<ThreadUpdateNode>();
			m_PendingSet = new DList<ThreadUpdateNode>();
			m_Blockers = new HashSet<int>();
			m_ExpectingExit = false;
			m_UpdateThread = new Thread(ThreadUpdate);
			m_UpdateThread.Start();
		}

		/// <summary>
		/// Call to join and dispose of this thread
		/// </summary>
		/// 
		public void Join()
		{
			// The flag is set before signalling so the woken thread sees it and leaves the loop;
			// Join blocks until the current pass ends.
			m_ExpectingExit = true;
			m_FrameSync.Set();
			m_UpdateThread.Join();
		}

		/// <summary>
		/// Trigger the sync in the main thread or on main thread
		/// </summary>
		/// 
		public void Sync()
		{
			m_FrameSync.Set();
		}

		/// <summary>
		/// Remove calls associated with the instance id
		/// </summary>
		/// 
		public void RemoveCalls(int instID)
		{
			lock (m_Blockers)
			{
				// Duplicate ids are ignored.
				if (!m_Blockers.Contains(instID))
					m_Blockers.Add(instID);
			}
		}

		/// <summary>
		/// Add work to this particular thread
		/// </summary>
		/// 
		public void AddWork(ThreadUpdateNode job)
		{
			lock (m_PendingSet)
			{
				job.AttachToWorker(this);
				// Adds the node's last measured time so balancing sees jobs added this frame
				// before they run; reset when merged.
				m_PendingWorkloadMs += job.TimeMs;
				m_PendingSet.InsertAtEnd(job);
			}
		}

		/// <summary>
		/// Called from the other threads
		/// </summary>
		/// 
		public void ThreadUpdate()
		{
			// Reused across passes.
			HashSet<int> copyBlock = new HashSet<int>();
			while (!m_ExpectingExit)
			{
				try
				{
					m_CPUTimeTicks = 0;
					{ // No locking when executing the ones owned by this thread
						lock (m_PendingSet)
						{
							// After the merge, the working set is touched only by this thread, so
							// execution runs without locks.
							m_WorkingSet.AppendAtEnd(m_PendingSet);
							m_PendingWorkloadMs = 0.0f;
						}
						ThreadUpdateNode node = m_WorkingSet.Root;
						// Blocks are snapshotted and cleared, so each one applies only to nodes
						// present in this pass.
						lock (m_Blockers)
						{
							copyBlock.Clear();
							foreach (int i in m_Blockers)
							{
								copyBlock.Add(i);
							}
							m_Blockers.Clear();
						}
						while (node != null)
						{
							bool execute = true;
							if (copyBlock.Contains(node.OwnerUID))
							{
								execute = false;
							}
							if (execute)
							{
								try
								{
									node.Execute();
								}
								catch (System.Exception e)
								{
									UnityEngine.Debug.LogException(e);
								}
								m_CPUTimeTicks += node.m_TimeTicks;
							}
							else
							{
								// Ending sets the complete flag, so the cleanup below returns the
								// node to the pool.
								node.End();
							}
							node = node.Next;
						}
						long totalTime = m_CPUTimeTicks;
						// 20,000 ticks at 10,000,000 per second gives 2 ms.
						float totalMs = (float)((1000 * totalTime) / (double)Stopwatch.Frequency);
						m_AvgCPUTimeMs.Value = totalMs;
						m_AvgCPUTimeMs.Update(0.02f);
						m_WorkloadEstimateMs = m_AvgCPUTimeMs.Value;
					}
					{ // Checking for work that is done, to push those back into main handler
						ThreadUpdateNode node = m_WorkingSet.Root;
						while (node != null)
						{
							// Next is captured before the node is unlinked or pushed.
							ThreadUpdateNode next = node.Next;
							if (node.IsComplete)
							{
								node.End();
								m_Handler.Push(node);
							}
							else if (node.ExpectingWait)
							{
								// Leaves this worker; when due, the handler gives it to whichever
								// worker is least loaded.
								node.Remove();
								m_Handler.AddToWaitingList(node);
							}
							node = next;
						}
					}
					copyBlock.Clear();
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
				// Wait here
				m_FrameSync.WaitOne();
			}
		}
	}
}
