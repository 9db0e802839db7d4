using System;
using System.Threading;
using System.Diagnostics;
using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Thread update node, used locally on workers to keep track of regular calls
	/// </summary>
	/// 
	public class ThreadUpdateNode : DListNode<ThreadUpdateNode>, IComparable<ThreadUpdateNode>
	{
		public JobInterfaceInternal m_Interface;
		public ThreadDelegate m_Call;
		public Stopwatch m_Stopwatch;
		public ThreadWorker m_Worker;
		public bool m_OnceOnly;
		public double m_ExpectedRunTimeSec;
		private float m_ExpectingWaitMs;
		/// <summary>
		/// Starts at 1 tick so a fresh node still adds a tiny non-zero estimate when first added to
		/// a worker.
		/// </summary>
		public long m_TimeTicks = 1;

		/// <summary>
		/// Is expecting wait
		/// </summary>
		/// 
		public bool ExpectingWait
		{
			get
			{
				return m_ExpectingWaitMs > 0.0f;
			}
		}

		public float ExpectingWaitTimeMs
		{
			get
			{
				return m_ExpectingWaitMs;
			}
		}

		public bool IsComplete
		{
			get
			{
				if (m_Interface != null)
					return m_Interface.IsComplete;
				return true;
			}
		}
		/// <summary>
		/// Last time taken on the worker for the last iteration
		/// </summary>
		/// 
		public float TimeMs
		{
			get
			{
				// At 10,000,000 ticks per second, 50,000 ticks gives 5 ms.
				return (float)((1000 * m_TimeTicks) / (double)Stopwatch.Frequency);
			}
		}

		public ThreadWorker Worker
		{
			get { return m_Worker; }
		}

		public MonoBehaviour Owner
		{
			get { return m_Interface.Owner; }
		}

		public int OwnerUID
		{
			get { return m_Interface.OwnerUID; }
		}

		public int CompareTo(ThreadUpdateNode other)
		{
			// Later run times sort first; equal times return -1, never 0.
			if (this.m_ExpectedRunTimeSec < other.m_ExpectedRunTimeSec)
			{
				return 1;
			}
			return -1;
		}

		public void AttachToWorker(ThreadWorker worker)
		{
			m_Worker = worker;
		}

		public void DetachFromWorker()
		{
			m_Worker = null;
		}

		public void Isolate()
		{
			DetachFromWorker();
			m_Interface.Isolate();
			m_Call = null;
		}

		/// <summary>
		/// Called by other threads, when an update is queued for object thread visit
		/// </summary>
		/// 
		public void Start(ThreadDelegate call, MonoBehaviour owner, bool onceOnly = false, UnityEngine.Object context = null)
		{
			m_OnceOnly = onceOnly;
			m_Call = call;
			if (m_Stopwatch == null)
			{
				m_Stopwatch = new Stopwatch();
			}
			if (m_Interface == null)
			{
				m_Interface = new JobInterfaceInternal();
			}
			// The stopwatch and interface are reused when the node comes from the pool.
			m_Interface.Start(owner, this, context);
		}

		/// <summary>
		/// Continue from the start, no longer expecting a wait
		/// </summary>
		/// 
		public void Continue()
		{
			m_ExpectingWaitMs = 0.0f;
		}

		/// <summary>
		/// Execute called once, with the thread specifc m_StopWatch object
		/// </summary>
		/// 
		public void Execute()
		{
			m_Stopwatch.Reset();
			m_Stopwatch.Start();
			// The owner is checked before every run; a dead owner completes the job without
			// calling it.
			if (m_Interface.OwnerExists)
			{
				m_Call(m_Interface);
				if (m_OnceOnly)
				{ // Pop when single execution
					m_Interface.Complete();
				}
				else
				{ // Wait when not complete
					// A repeating job that did not sleep keeps wait 0 and stays in the working set
					// for the next frame.
					m_ExpectingWaitMs = m_Interface.EndExecute();
				}
			}
			else
			{ // Kill thing when owner dies
				m_Interface.Complete();
			}
			// Measures the whole Execute, including the owner check.
			m_TimeTicks = m_Stopwatch.ElapsedTicks;
		}

		/// <summary>
		/// End is called by externals ( also internally )
		/// </summary>
		/// 
		public void End()
		{
			m_Stopwatch.Stop();
			m_Interface.End();
			m_Call = null;
		}
	}
}
