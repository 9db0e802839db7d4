using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Thread handler singleton
	/// Create 1 Instance and let the per platform worker count take care of what it needs
	/// When changing worker count, make sure all threads are dead and respawn
	/// </summary>
	[AddComponentMenu("")]
	public class ThreadHandler : Singleton<ThreadHandler>
	{
		public int m_WorkerCount = 0;
		private DList<ThreadUpdateNode> m_JobPool;
		private DList<ThreadUpdateNode> m_WaitingQueue;
		VoidDelegate m_MainThreadCalls = null;
		readonly object m_MainThreadLock = new object();
		ThreadWorker[] m_Workers = null;
		ThreadWorker m_LongWorker = null;
		private Stopwatch m_Timer = null;
		private double m_TotalTimeSec = 0.0;
		private float m_DeltaTime = 0.0f;
		private bool m_Valid = false;

		public float DeltaTime { get { return m_DeltaTime; } }
		public bool Valid { get { return m_Valid; } }

		/// <summary>
		/// Call a function einmalig on a long thread
		/// </summary>
		/// <param name="call">Call.</param>
		/// <param name="owner">Owner.</param>
		/// <param name="context">Context.</param>
		/// 
		public static void CallOnceOnLongThread(ThreadDelegate call, MonoBehaviour owner, UnityEngine.Object context = null)
		{
			// Calls made before the first Update, or when no handler exists, are dropped silently,
			// because Valid only becomes true inside Update.
			if (ThreadHandler.Exists && Singleton<ThreadHandler>.Instance.Valid)
			{
				// Reuses a pooled node if one is free, otherwise allocates a new one.
				ThreadUpdateNode newNode = Singleton<ThreadHandler>.Instance.Pop();

				newNode.Start(call, owner, true, context);

				Singleton<ThreadHandler>.Instance.InternalAddLongJob(newNode);
			}
		}

		/// <summary>
		/// Call a function einmalig on a normal thread
		/// </summary>
		/// <param name="call">Call.</param>
		/// <param name="owner">Owner.</param>
		/// <param name="context">Context.</param>
		/// 
		public static void CallOnceOnThread(ThreadDelegate call, MonoBehaviour owner, UnityEngine.Object context = null)
		{
			if (ThreadHandler.Exists && Singleton<ThreadHandler>.Instance.Valid)
			{
				ThreadUpdateNode newNode = Singleton<ThreadHandler>.Instance.Pop();
				newNode.Start(call, owner, true, context);
				Singleton<ThreadHandler>.Instance.InternalAddJob(newNode);
			}
		}

		/// <summary>
		/// Call a function endlessly on a thread, untill compelte is set on the job interface
		/// or the owner ( being a mono behaviour ) dies
		/// </summary>
		/// <param name="call">Call.</param>
		/// <param name="owner">Owner.</param>
		/// <param name="context">Context.</param>
		/// 
		public static void CallOnThread(ThreadDelegate call, MonoBehaviour owner, UnityEngine.Object context = null)
		{
			if (ThreadHandler.Exists && Singleton<ThreadHandler>.Instance.Valid)
			{
				ThreadUpdateNode newNode = Singleton<ThreadHandler>.Instance.Pop();
				newNode.Start(call, owner, false, context);
				Singleton<ThreadHandler>.Instance.InternalAddJob(newNode);
			}
		}

		/// <summary>
		/// Remove all calls associated with the owner mono behaviour
		/// </summary>
		/// <param name="owner">Owner.</param>
		/// 
		public static void RemoveThreadCalls(MonoBehaviour owner)
		{
			if (ThreadHandler.Exists && Singleton<ThreadHandler>.Instance.Valid)
			{
				// Workers only record the owner id here; their nodes are ended on each worker's
				// next pass, not now.
				int workerCount = Singleton<ThreadHandler>.Instance.m_Workers.Length;
				int instID = owner.GetInstanceID();
				for (int i = 0; i < workerCount; i++)
				{
					Singleton<ThreadHandler>.Instance.m_Workers[i].RemoveCalls(instID);
				}
				lock (Singleton<ThreadHandler>.Instance.m_WaitingQueue)
				{
					ThreadUpdateNode threadUpdateNode = Singleton<ThreadHandler>.Instance.m_WaitingQueue.Root;
					while (threadUpdateNode != null)
					{
						// Next is read first because pushing relinks the node into the pool list.
						ThreadUpdateNode tmp = threadUpdateNode.Next;
						// Owner returns null once the weak reference is gone, so such nodes never
						// match here.
						if (threadUpdateNode.Owner == owner)
						{
							threadUpdateNode.End();
							Singleton<ThreadHandler>.Instance.Push(threadUpdateNode);
						}
						threadUpdateNode = tmp;
					}
				}
			}
		}

		/// <summary>
		/// Start all workers, worker count is given by parameter
		/// </summary>
		/// 
		public void StartWorkers(int workerCount)
		{
			// Running threads must be joined before the array is replaced, or they would keep
			// running unreferenced.
			if (m_Workers != null) // Join and stop already living threads
			{
				int worker = m_Workers.Length;
				for (int i = 0; i < worker; i++)
				{
					m_Workers[i].Join();
				}
				m_Workers = null;
			}

			if (m_LongWorker != null)
			{
				m_LongWorker.Join();
				m_LongWorker = null;
			}

			int workersToUse = workerCount;

			// let the platform decide
			if (workersToUse <= 0)
			{
				// With 8 cores this gives 6 workers; with 2 to 4 cores it gives 2.
				workersToUse = Mathf.Max(2, SystemInfo.processorCount - 2);
			}

			m_WorkerCount = workersToUse;

			m_Workers = new ThreadWorker[workersToUse];

			for (int i = 0; i < workersToUse; i++)
			{
				m_Workers[i] = new ThreadWorker();
				m_Workers[i].Start(this);
			}

			// The long worker is separate and never chosen by the load balancing in
			// InternalAddJob.
			m_LongWorker = new ThreadWorker();
			m_LongWorker.Start(this);
		}

		/// <summary>
		/// Initialize when necesary, only when calls are added
		/// </summary>
		/// 
		private void ValidateState()
		{
			// Lazy setup on the first Update; until then every job API is a no-op.
			if (!m_Valid)
			{
				m_JobPool = new DList<ThreadUpdateNode>();
				m_WaitingQueue = new DList<ThreadUpdateNode>();

				m_Timer = new Stopwatch();
				// Timer start is time zero for m_TotalTimeSec and every m_ExpectedRunTimeSec.
				m_Timer.Start(); // We consider start to be our own point in time
				m_Valid = true;
			}
		}

		/// <summary>
		/// Grabbing a job node from the pool
		/// </summary>
		/// 
		private ThreadUpdateNode Pop()
		{
			ThreadUpdateNode popped;
			// The pool is shared: Pop runs on any caller thread and Push runs on workers.
			lock (this)
			{
				popped = m_JobPool.Root;
				if (popped == null)
					popped = new ThreadUpdateNode();
				else
					popped.Remove();
			}
			return popped;
		}

		/// <summary>
		/// Putting back a finished job in the pool
		/// </summary>
		/// 
		public void Push(ThreadUpdateNode node)
		{
			if (Valid)
			{
				// Isolate clears the call, owner and worker before the node rejoins the pool.
				node.Isolate();
				lock (this)
				{
					m_JobPool.InsertAtEnd(node);
				}
			}
		}

		/// <summary>
		/// Insert a long job
		/// </summary>
		/// 
		private void InternalAddLongJob(ThreadUpdateNode node)
		{
			m_LongWorker.AddWork(node);
		}

		/// <summary>
		/// Insert a normal job, it will automatically be distributed amongs the workers
		/// </summary>
		/// 
		private void InternalAddJob(ThreadUpdateNode node)
		{
			int workerCount = m_Workers.Length;
			int bestIndex = 0;
			// A strict less-than gives ties to the lower index; if every load is at or above this
			// bound, worker 0 is used.
			float bestTime = 1000000.0f;
			// Check the worker with the lightest workload
			for (int i = 0; i < workerCount; i++)
			{
				// Smoothed CPU time plus the estimate of jobs added since that worker's last pass.
				float curTime = m_Workers[i].TotalWorkloadMs;
				if (curTime < bestTime)
				{
					bestTime = curTime;
					bestIndex = i;
				}
			}
			m_Workers[bestIndex].AddWork(node);
		}

		/// <summary>
		/// Add a call to the main thread, it will be called during next update
		/// </summary>
		/// 
		public void AddMainThreadCall(VoidDelegate call)
		{
			if (Valid)
			{
				// Calls run in the order added during the next Update, then the list is cleared.
				lock (m_MainThreadLock)
				{
					m_MainThreadCalls += call;
				}
			}
		}

		/// <summary>
		/// Add a job to the waiting queue, it will sit there untill expired
		/// </summary>
		/// 
		public void AddToWaitingList(ThreadUpdateNode node)
		{
			if (Valid)
			{
				// A 250 ms wait at total time 10.0 s gives an expected run time of 10.25 s.
				double elapsedSec = node.ExpectingWaitTimeMs / 1000.0;
				node.m_ExpectedRunTimeSec = m_TotalTimeSec + elapsedSec;
				lock (m_WaitingQueue)
				{
					ThreadUpdateNode insertAfter = m_WaitingQueue.Root;
					// Keeps the queue in ascending run-time order; equal times go after existing
					// entries.
					while (insertAfter != null)
					{
						if (node.m_ExpectedRunTimeSec < insertAfter.m_ExpectedRunTimeSec)
						{
							m_WaitingQueue.InsertBefore(insertAfter, node);
							return;
						}
						insertAfter = insertAfter.Next;
					}
					m_WaitingQueue.InsertAtEnd(node);
				}
			}
		}

		/// <summary>
		/// If disabled, we stop and kill all threads
		/// </summary>
		/// 
		void OnDisable()
		{
			// Requires StartWorkers to have run, since both m_Workers and m_LongWorker are used.
			int worker = m_Workers.Length;
			for (int i = 0; i < worker; i++)
			{
				m_Workers[i].Join();
			}
			m_LongWorker.Join();
		}

		/// <summary>
		/// Triggers the sync on all threads, making them start their update
		/// </summary>
		/// 
		private void TriggerSync()
		{
			int worker = m_Workers.Length;
			for (int i = 0; i < worker; i++)
			{
				m_Workers[i].Sync();
			}
			m_LongWorker.Sync();
		}

		/// <summary>
		/// Update, make calls back to main thread, add to waiting queue, remove from waiting queue
		/// and most importantly start the sync with worker threads
		/// </summary>
		/// 
		void Update()
		{
			ValidateState();
			if (Valid)
			{
				// Seconds since the timer started, from ticks divided by ticks per second.
				m_TotalTimeSec = (double)m_Timer.ElapsedTicks / Stopwatch.Frequency;
				lock (this)
				{
					m_DeltaTime = Time.deltaTime;
				}
				{ // entries in waiting need to be scanned every tick
					bool dequing = true;
					// The queue is sorted, so only the root is checked, and the loop stops at the
					// first node not yet due. The lock is taken again on each pass.
					while (dequing)
					{
						dequing = false;
						lock (m_WaitingQueue)
						{
							ThreadUpdateNode node = m_WaitingQueue.Root;
							if (node != null)
							{ // requeue until expired
								if (node.m_ExpectedRunTimeSec <= m_TotalTimeSec)
								{
									dequing = true;
									node.Remove();
									// Clearing the wait stops the worker from sending the node
									// straight back here.
									node.Continue();
									// Due nodes are rebalanced over the normal workers, even if
									// they first ran on the long worker.
									InternalAddJob(node);
								}
							}
						}
					}
				}
				VoidDelegate calls;
				lock (m_MainThreadLock)
				{
					calls = m_MainThreadCalls;
					m_MainThreadCalls = null;
				}
				if (calls != null)
				{ // all the remaining one time only calls
					calls();
				}
				{
					// Sync comes last so nodes requeued above are picked up in this frame's pass.
					TriggerSync();
				}
			}
		}
	}
}
