/*
 * Base step for the launch queue: Execute calls Start once, then Update on each later call until
 * Finish is set; Reset rearms both flags.
 */
namespace Discord
{
	public class LaunchCommand : DListNode<LaunchCommand>
	{
		public LaunchCommand() {}

		public bool Finished
		{
			get
			{
				return m_Finished;
			}
		}

		public virtual void Start()
		{
			Finish();
		}

		public virtual void Update()
		{
		}
		
		public virtual void Clear()
		{
		}

		public void Finish()
		{
			m_Finished = true;
		}

		public void Reset()
		{
			m_Started = false;
			m_Finished = false;
		}

		//Non-virtual, calls Start to Begin
		public void Execute()
		{
			if (!m_Started)
			{
				Start();
				m_Started = true;
			}

			// Checked after Start, so a command that finishes inside Start skips Update.
			if (!m_Finished)
			{
				Update();
			}
		}


		bool m_Finished = false;
		bool m_Started = false;
	}
}
