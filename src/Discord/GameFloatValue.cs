// Project type: a float value whose every set is passed to the connected GameEventMonitors.
using System;

namespace Discord
{
    [Serializable]
    public class GameFloatValue : GameEvent
    {
        private float m_Value;

        /// <summary>
        /// Every set is signalled, even when the value is unchanged.
        /// </summary>
        public float Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                ForEachMonitor((monitor, name) => monitor.FloatSignal(name, value));
            }
        }
    }
}
