/*
 * Ordered list with duplicates plus a dictionary counting the copies of each value, so Contains
 * and ObjectCount are hash lookups while enumeration and indexing follow insertion order. Only the
 * list is serialized, and the counts are rebuilt from it after deserialization. Add allows
 * duplicates, while AddUnique adds only values not yet present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Discord
{
    public class IndexedSet<T> : IEnumerable<T>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<T> m_List = new List<T>();
        /// <summary>
        /// Maps each value to its number of copies in m_List; a value with zero copies has no
        /// entry.
        /// </summary>
        private Dictionary<T, int> m_Dict = new Dictionary<T, int>();

        public int Count { get { return m_List.Count; } }
        public T this[int index]
        {
            get
            {
                return m_List[index];
            }
        }
        /// <summary>
        /// Exposes the backing list itself; changes made through it do not update the counts.
        /// </summary>
        public List<T> List { get { return m_List; } }

        public void OnBeforeSerialize() { }
        /// <summary>
        /// Rebuilds the counts from the serialized list; only totals matter, so the iteration order
        /// has no effect.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_Dict.Clear();
            for (int i = m_List.Count - 1; i >= 0; i--)
            {
                AddToSet(m_List[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            int lim = m_List.Count;
            for (int i = 0; i < lim; i++)
                yield return m_List[i];
        }
        public IEnumerator<T> GetEnumerator()
        {
            int lim = m_List.Count;
            for (int i = 0; i < lim; i++)
                yield return m_List[i];
        }
        public override string ToString()
        {
            return m_List.ToString();
        }
        /// <summary>
        /// Increments the stored count, starting from 0 for a new value.
        /// </summary>
        private void AddToSet(T obj)
        {
            m_Dict[obj] = ObjectCount(obj) + 1;
        }

        /// <summary>
        /// Returns false and adds nothing when the value is already present.
        /// </summary>
        public bool AddUnique(T obj)
        {
            if (!m_Dict.ContainsKey(obj))
            {
                Add(obj);
                return true;
            }
            return false;
        }
        public void Add(T obj)
        {
            m_List.Add(obj);
            AddToSet(obj);
        }
        public int ObjectCount(T obj)
        {
            int count = 0;
            if (m_Dict.TryGetValue(obj, out count))
            {
                return count;
            }
            return 0;
        }
        /// <summary>
        /// Removes the first occurrence from the list and decrements the count, dropping the entry
        /// once the count reaches zero.
        /// </summary>
        public bool Remove(T obj)
        {
            int cnt = ObjectCount(obj);
            if (cnt > 0)
            {
                m_List.Remove(obj);
                if (cnt == 1)
                {
                    m_Dict.Remove(obj);
                }
                else
                {
                    m_Dict[obj] = cnt - 1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the count first, then scans the list from the end and stops once all counted
        /// copies are gone.
        /// </summary>
        public bool RemoveAll(T obj)
        {
            int cnt = ObjectCount(obj);
            if (cnt > 0)
            {
                m_Dict.Remove(obj);
                // With [a,b,a] and a count of 2 for a, the scan removes indices 2 and 0 and stops
                // there.
                for (int i = m_List.Count - 1; cnt > 0 && i >= 0; i--)
                {
                    if (EqualityComparer<T>.Default.Equals(m_List[i], obj))
                    {
                        m_List.RemoveAt(i);
                        cnt--;
                    }
                }
                return true;
            }
            return false;
        }
        public bool Contains(T item)
        {
            return m_Dict.ContainsKey(item);
        }
        public void Clear()
        {
            m_List.Clear();
            m_Dict.Clear();
        }
    }

    /// <summary>
    /// Closed subclasses for common element types, each marked Serializable.
    /// </summary>
    [System.Serializable]
    public class StringIndexedSet : IndexedSet<string> { }
    [System.Serializable]
    public class IntIndexedSet : IndexedSet<int> { }
    [System.Serializable]
    public class FloatIndexedSet : IndexedSet<float> { }
    [System.Serializable]
    public class BoolIndexedSet : IndexedSet<bool> { }
    [System.Serializable]
    public class GameObjectIndexedSet : IndexedSet<GameObject> { }
}
