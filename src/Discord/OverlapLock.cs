/*
 * Holds one boolean flag that callers read and set through Locked.
 */
namespace Discord
{
	public class OverlapLock
	{
		private bool m_Locked;
		public bool Locked { get { return m_Locked; } set { m_Locked = value; } }
	}
}
