// Project type: game events kept by name, for generators whose event names are only known at run time.
using System;

namespace Discord
{
    [Serializable]
    public class GameEventDictionary
    {
        private ValueDictionary<GameEvent> m_Dictionary = new ValueDictionary<GameEvent>();

        public ValueDictionary<GameEvent> Dictionary
        {
            get { return m_Dictionary; }
        }

        /// <summary>
        /// A name with no event does nothing.
        /// </summary>
        public void Signal(string name)
        {
            GameEvent evt = m_Dictionary[name];
            if (evt != null)
            {
                evt.Signal();
            }
        }
    }
}
