// Project type: a named event that a behaviour signals to the GameEventMonitors its field is connected to.
using System;
using System.Collections.Generic;

namespace Discord
{
    /// <summary>
    /// GameEventMonitor.GatherEvents connects each GameEvent field under its field name without
    /// "m_"; Signal passes that name to every connected monitor, and does nothing with none.
    /// </summary>
    [Serializable]
    public class GameEvent
    {
        [NonSerialized]
        private List<GameEventMonitor> m_Monitors;
        [NonSerialized]
        private List<string> m_Names;

        public void Connect(GameEventMonitor monitor, string name)
        {
            if (m_Monitors == null)
            {
                m_Monitors = new List<GameEventMonitor>();
                m_Names = new List<string>();
            }

            // A regather connects again; the monitor keeps one entry under the latest name.
            int index = m_Monitors.IndexOf(monitor);
            if (index >= 0)
            {
                m_Names[index] = name;
            }
            else
            {
                m_Monitors.Add(monitor);
                m_Names.Add(name);
            }
        }

        public void Signal()
        {
            ForEachMonitor((monitor, name) => monitor.Signal(name));
        }

        protected void ForEachMonitor(Action<GameEventMonitor, string> call)
        {
            if (m_Monitors == null)
                return;

            for (int i = 0; i < m_Monitors.Count; ++i)
            {
                // Monitors destroyed since connecting are skipped.
                if (m_Monitors[i] != null)
                {
                    call(m_Monitors[i], m_Names[i]);
                }
            }
        }

        public void SignalIfTrue(bool condition)
        {
            if (condition)
            {
                Signal();
            }
        }
    }
}
