// Project type: an int value whose every set is passed to the connected GameEventMonitors.
using System;

namespace Discord
{
    [Serializable]
    public class GameIntValue : GameEvent
    {
        private int m_Value;

        /// <summary>
        /// Every set is signalled, even when the value is unchanged.
        /// </summary>
        public int Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                ForEachMonitor((monitor, name) => monitor.IntSignal(name, value));
            }
        }
    }
}
