// Project type: a serializable dictionary keyed by string.
using System;

namespace Discord
{
    [Serializable]
    public class ValueDictionary<T> : SerializedDictionary<string, T>
    {
        public bool Contains(string key)
        {
            return Data.ContainsKey(key);
        }
    }
}
