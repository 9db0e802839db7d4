using System;
using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Job interface, visible in users thread function
	/// </summary>
	/// 
	public class JobInterface
	{
		/// <summary>
		/// Complete only sets this flag; the worker removes the node after the current call
		/// returns.
		/// </summary>
		protected bool m_Dead = false;
		protected float m_WaitMs = 0.0f;
		protected WeakReference m_Owner = null;
		protected int m_OwnerUID = 0;
		protected ThreadUpdateNode m_Thread = null;
		protected ThreadHandler m_Handler = null;
		protected UnityEngine.Object m_Context = null;

		/// <summary>
		/// Check whether the ownder object ( mono behaviour ) still exists
		/// </summary>
		/// 
		public bool OwnerExists
		{
			get
			{
				// m_Owner is null after End, so this must not be read on an ended interface.
				return m_Owner.IsAlive;
			}
		}

		/// <summary>
		/// Check whether the job is complete
		/// </summary>
		/// 
		public bool IsComplete
		{
			get
			{
				return m_Dead;
			}
		}

		/// <summary>
		/// Return the owner, when the owner dies, it will return null
		/// </summary>
		/// 
		public MonoBehaviour Owner
		{
			get
			{
				return m_Owner.Target as MonoBehaviour;
			}
		}

		/// <summary>
		/// Get instance id of the owner object
		/// </summary>
		/// 
		public int OwnerUID
		{
			get
			{
				return m_OwnerUID;
			}
		}

		/// <summary>
		/// Context for the specified call
		/// </summary>
		/// 
		public UnityEngine.Object Context
		{
			get
			{
				return m_Context;
			}
		}

		/// <summary>
		/// Get the thread handler object, it is used to gather some globally adjusted values from
		/// the potentially thread specific queries
		/// </summary>
		/// 
		private ThreadHandler Handler
		{
			get
			{
				if (m_Handler == null)
				{
					// Resolved lazily through the node's worker, which is set when the node is
					// added to a worker.
					m_Handler = m_Thread.Worker.Handler;
				}
				return m_Handler;
			}
		}

		/// <summary>
		/// Get the time since last frame on main thread
		/// </summary>
		/// 
		public float DeltaTime
		{
			get
			{
				return Handler.DeltaTime;
			}
		}

		/// <summary>
		/// This will be called by the thread update system, will end the current job execution
		/// and return the millisecond fraction frame wait time that was build during the call
		/// </summary>
		/// 
		public float EndExecute()
		{
			// Sleep totals from one execution; for example, Sleep(5) twice returns 10. The total
			// is reset so the next run starts at zero.
			float timeWaiting = m_WaitMs;
			m_WaitMs = 0.0f;
			return timeWaiting;
		}

		/// <summary>
		/// Mark job as complete so that the executer will dequeue the node ( which will be reused )
		/// and also terminate the current job call ( can be called during execution )
		/// </summary>
		/// 
		public void Complete()
		{
			m_Dead = true;
		}

		/// <summary>
		/// Tell the system to wait a fractional amount of milliseconds before executing this call again
		/// </summary>
		/// 
		public void Sleep(float ms)
		{
			// Repeated calls add up rather than replace.
			m_WaitMs += ms;
		}

		/// <summary>
		/// Call a directive on the main thread - should absolutely be avoided in long threads
		/// ( but used in short ones only )
		/// </summary>
		/// 
		public void CallOnMainThread(VoidDelegate func)
		{
			Handler.AddMainThreadCall(func);
		}
	}

	/// <summary>
	/// Internal job interface, used internally by the threads only
	/// </summary>
	/// 
	public class JobInterfaceInternal : JobInterface
	{
		/// <summary>
		/// Call when a new job is started with the numerou paramaters
		/// </summary>
		/// 
		public void Start(MonoBehaviour owner, ThreadUpdateNode job, UnityEngine.Object context = null)
		{
			m_Context = context;
			m_Thread = job;
			// A weak reference so a queued job does not keep its owner alive. A null owner gives
			// IsAlive false, so the job completes without running.
			m_Owner = new WeakReference(owner, false);
			m_Dead = false;
			m_WaitMs = 0.0f;
			// With a null owner the previous UID of this reused interface is kept.
			if (owner != null)
			{
				m_OwnerUID = owner.GetInstanceID();
			}
		}

		/// <summary>
		/// When job is ended, nullify and kill
		/// </summary>
		/// 
		public void End()
		{
			m_Owner = null;
			m_Dead = true;
		}

		/// <summary>
		/// Isolate is called when the node is moved to the free nodes list
		/// </summary>
		/// 
		public void Isolate()
		{
			// Same as End, plus dropping the node link for the pool.
			End();
			m_Thread = null;
		}
	}
}
