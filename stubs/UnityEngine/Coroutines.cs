// Stand-in for the Unity engine: coroutines, yield instructions, AsyncOperation, and the Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Coroutines.Wait m_Wait;
		internal object m_WaitOn;
		internal double m_WaitUntil;
		internal int m_YieldFrame;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	/// <summary>Scaled time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waits while keepWaiting is true; checked when yielded and then once a frame after Update.</summary>
	public abstract class CustomYieldInstruction
	{
		/// <summary>
		/// Unlike Unity's CustomYieldInstruction, this class does not implement IEnumerator, so
		/// Advance recognises it only by its type and polls keepWaiting.
		/// </summary>
		public abstract bool keepWaiting { get; }
	}

	/// <summary>Unscaled time; the wait starts at the first check (when yielded).</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Seconds;
		float m_End = -1f;

		public WaitForSecondsRealtime(float time) { m_Seconds = time; }

		public override bool keepWaiting
		{
			get
			{
				// The end time is set once and never cleared, so an instance yielded a second time
				// stops waiting at once. Unity resets it when the wait ends, so the same object
				// can be yielded again.
				if (m_End < 0f)
					m_End = Time.realtimeSinceStartup + m_Seconds;
				return Time.realtimeSinceStartup < m_End;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	/// <summary>A scene load or unload; done when the loop has carried it out (next frame).</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Only 0 or 1 here; Unity reports values in between while the operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	internal static class Coroutines
	{
		internal enum Wait { Frame, Seconds, FixedUpdate, EndOfFrame, Poll, Child }

		sealed class Timer
		{
			public MonoBehaviour m_Owner;
			public string m_Method;
			public double m_Due;
			public float m_Repeat;
		}

		static readonly List<Coroutine> s_Running = new List<Coroutine>();
		static readonly List<Timer> s_Timers = new List<Timer>();

		internal static void Clear()
		{
			s_Running.Clear();
			s_Timers.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Root = routine;
			co.m_Stack.Push(routine);
			s_Running.Add(co);
			Advance(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in s_Running.ToArray())
				if ((object)co.m_Owner == owner && !co.m_Done && match(co))
					Finish(co, false);
		}

		internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

		static void Finish(Coroutine co, bool wakeWaiters)
		{
			co.m_Done = true;
			s_Running.Remove(co);
			Coroutine[] waiters = co.m_Waiters.ToArray();
			co.m_Waiters.Clear();
			if (wakeWaiters)
				foreach (Coroutine w in waiters)
					if (!w.m_Done)
						Advance(w);
		}

		/// <summary>Runs the coroutine until it yields something that waits, or ends.</summary>
		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, co.m_Owner);
					Finish(co, true);
					return;
				}
				if (co.m_Done)
					return;
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0)
					{
						Finish(co, true);
						return;
					}
					continue;
				}

				object y = top.Current;
				co.m_YieldFrame = Time.frameCount;
				co.m_WaitOn = y;
				if (y is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)y);
					continue;
				}
				if (y is CustomYieldInstruction)
				{
					if (!((CustomYieldInstruction)y).keepWaiting)
						continue;
					co.m_Wait = Wait.Poll;
					return;
				}
				if (y is AsyncOperation)
				{
					if (((AsyncOperation)y).isDone)
						continue;
					co.m_Wait = Wait.Poll;
					return;
				}
				if (y is Coroutine)
				{
					Coroutine child = (Coroutine)y;
					if (child.m_Done)
						continue;
					child.m_Waiters.Add(co);
					co.m_Wait = Wait.Child;
					return;
				}
				if (y is WaitForSeconds)
				{
					co.m_Wait = Wait.Seconds;
					co.m_WaitUntil = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
					return;
				}
				if (y is WaitForFixedUpdate)
				{
					co.m_Wait = Wait.FixedUpdate;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					co.m_Wait = Wait.EndOfFrame;
					return;
				}
				co.m_Wait = Wait.Frame;
				return;
			}
		}

		/// <summary>
		/// Frame phase (after Update): null, WaitForSeconds and polled waits, never in the frame
		/// they were yielded. FixedUpdate / EndOfFrame phases: those yielded before this point.
		/// </summary>
		internal static void Resume(Wait phase)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (co.m_Done || !co.m_Owner || !co.m_Owner.m_GameObject.activeInHierarchy)
					continue;
				bool go;
				switch (co.m_Wait)
				{
					case Wait.Frame:
						go = phase == Wait.Frame && co.m_YieldFrame < Time.frameCount;
						break;
					case Wait.Seconds:
						go = phase == Wait.Frame && co.m_YieldFrame < Time.frameCount && Time.s_Time >= co.m_WaitUntil - 1e-6;
						break;
					case Wait.Poll:
						go = phase == Wait.Frame && co.m_YieldFrame < Time.frameCount && !Polling(co.m_WaitOn);
						break;
					case Wait.FixedUpdate:
					case Wait.EndOfFrame:
						go = phase == co.m_Wait;
						break;
					default:
						go = false;
						break;
				}
				if (go)
					Advance(co);
			}
		}

		static bool Polling(object waitOn)
		{
			CustomYieldInstruction custom = waitOn as CustomYieldInstruction;
			if (custom != null)
				return custom.keepWaiting;
			AsyncOperation op = waitOn as AsyncOperation;
			return op != null && !op.isDone;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			Timer t = new Timer();
			t.m_Owner = owner;
			t.m_Method = method;
			t.m_Due = Time.s_Time + time;
			t.m_Repeat = repeat;
			s_Timers.Add(t);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Timers.RemoveAll(t => (object)t.m_Owner == owner && (method == null || t.m_Method == method));
		}

		/// <summary>Calls due Invoke/InvokeRepeating methods (scaled time); a repeating one is due again after its rate.</summary>
		internal static void RunInvokes()
		{
			foreach (Timer t in s_Timers.ToArray())
			{
				if (Time.s_Time < t.m_Due - 1e-6 || !s_Timers.Contains(t))
					continue;
				if (!t.m_Owner)
				{
					s_Timers.Remove(t);
					continue;
				}
				if (t.m_Repeat > 0f)
					t.m_Due += t.m_Repeat;
				else
					s_Timers.Remove(t);
				if (!Messages.Call(t.m_Owner, t.m_Method))
					Debug.LogError("Trying to Invoke method: " + t.m_Owner.GetType().Name + "." + t.m_Method + " couldn't be called.");
			}
		}
	}
}
