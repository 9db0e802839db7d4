// Project type: a float value whose every set is passed to the connected GameEventMonitors.
using System;
using System.Collections.Generic;

namespace Discord
{
    [Serializable]
    public class GameFloatValue
    {
        [NonSerialized]
        private List<GameEventMonitor> m_Monitors;
        [NonSerialized]
        private List<string> m_Names;
        private float m_Value;

        public void Connect(GameEventMonitor monitor, string name)
        {
            if (m_Monitors == null)
            {
                m_Monitors = new List<GameEventMonitor>();
                m_Names = new List<string>();
            }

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

        /// <summary>
        /// Every set is signalled, even when the value is unchanged.
        /// </summary>
        public float Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (m_Monitors == null)
                    return;

                for (int i = 0; i < m_Monitors.Count; ++i)
                {
                    if (m_Monitors[i] != null)
                    {
                        m_Monitors[i].FloatSignal(m_Names[i], value);
                    }
                }
            }
        }
    }
}
