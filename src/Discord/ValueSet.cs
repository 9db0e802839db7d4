// Project type: a serializable set, kept as a list when serialized.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Data is the live set; the engine stores only the list, written before serializing and read
    /// back on first use after loading or copying.
    /// </summary>
    [Serializable]
    public class ValueSet<T> : ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<T> m_List = new List<T>();
        [NonSerialized]
        private HashSet<T> m_Data;

        public HashSet<T> Data
        {
            get
            {
                if (m_Data == null)
                {
                    m_Data = new HashSet<T>(m_List);
                }
                return m_Data;
            }
        }

        public int Count { get { return Data.Count; } }

        public bool Add(T value)
        {
            return Data.Add(value);
        }

        public bool Remove(T value)
        {
            return Data.Remove(value);
        }

        public bool Contains(T value)
        {
            return Data.Contains(value);
        }

        /// <summary>
        /// True when every value of the other set is in this one; an empty set is always contained.
        /// </summary>
        public bool Contains(ValueSet<T> other)
        {
            return Data.IsSupersetOf(other.Data);
        }

        public void Clear()
        {
            Data.Clear();
        }

        public void OnBeforeSerialize()
        {
            if (m_Data == null)
                return;

            m_List.Clear();
            m_List.AddRange(m_Data);
        }

        public void OnAfterDeserialize()
        {
            m_Data = null;
        }
    }

    [Serializable]
    public class StringValueSet : ValueSet<string> { }
    [Serializable]
    public class IntValueSet : ValueSet<int> { }
}
