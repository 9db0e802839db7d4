/*
 * Holds one queued build callback and its owning builder. It passes itself to the callback, so the
 * callback can read how many times it has run and mark itself done.
 */
using UnityEngine;

namespace Discord
{
	public class NestedPrefabJob : DListNode<NestedPrefabJob>, IJobInterface
	{
		private bool					m_Finished = false;
		private int						m_CallCount = 0;
		private JobDelegate				m_Call = null;
		private NestedPrefabBuilder		m_Builder = null;

		public bool Finished
		{
			get { return m_Finished; }
		}
		public NestedPrefabBuilder Builder
		{
			get { return m_Builder; }
		}

		public void Init( JobDelegate call, NestedPrefabBuilder builder )
		{
			m_Finished = false;
			m_Call = call;
			m_Builder = builder;
		}

		public void Clear()
		{
			m_Call = null;
		}

		public void Invoke()
		{
			if (!Finished)
			{
				m_Call( this );
				// The count rises only after the callback returns, so the callback sees 0 on its
				// first run.
				++m_CallCount;
			}
		}

		public bool IsFinished()
		{
			return Finished;
		}

		public int CallCount()
		{
			return m_CallCount;
		}

		public bool IsFirstCall()
		{
			return (m_CallCount == 0);
		}

		public void Finish()
		{
			m_Finished = true;
		}
	}
}
