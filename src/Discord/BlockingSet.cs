/*
 * Tracks which Unity objects currently hold a block: the set counts as set while at least one
 * blocker is registered.
 */
using UnityEngine;

namespace Discord
{
    public class BlockingSet
    {
        [SerializeField]
        private ValueSet<Object> m_Blockers = new ValueSet<Object>();

        public bool IsSet { get { return m_Blockers.Count > 0; } }
        public int Count { get { return m_Blockers.Count; } }

        /// <summary>
        /// Block skips a blocker that is already present and Unblock skips one that is absent, so
        /// repeated calls with the same object are harmless.
        /// </summary>
        public void Block(UnityEngine.Object blocker)
        {
            if (!m_Blockers.Contains(blocker))
            {
                m_Blockers.Add(blocker);
            }
        }

        public void Unblock(UnityEngine.Object blocker)
        {
            if (m_Blockers.Contains(blocker))
            {
                m_Blockers.Remove(blocker);
            }
        }
    }
}
