// Project type: a dictionary the engine can store, kept as parallel key and value lists when serialized.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Data is the live dictionary. The engine stores only the two lists: they are written from
    /// Data before serializing, and Data is rebuilt from them on first use after loading or
    /// copying.
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> m_Keys = new List<TKey>();
        [SerializeField]
        private List<TValue> m_Values = new List<TValue>();
        [NonSerialized]
        private Dictionary<TKey, TValue> m_Data;

        public Dictionary<TKey, TValue> Data
        {
            get
            {
                if (m_Data == null)
                {
                    m_Data = new Dictionary<TKey, TValue>();
                    for (int i = 0; i < m_Keys.Count && i < m_Values.Count; ++i)
                    {
                        m_Data[m_Keys[i]] = m_Values[i];
                    }
                }
                return m_Data;
            }
        }

        /// <summary>
        /// Reading a missing key gives the default value instead of throwing.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                Data.TryGetValue(key, out value);
                return value;
            }
            set { Data[key] = value; }
        }

        public void Clear()
        {
            Data.Clear();
        }

        public void OnBeforeSerialize()
        {
            if (m_Data == null)
                return;

            m_Keys.Clear();
            m_Values.Clear();
            foreach (var kvp in m_Data)
            {
                m_Keys.Add(kvp.Key);
                m_Values.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            m_Data = null;
        }
    }
}
