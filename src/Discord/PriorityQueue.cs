// Project type: a binary heap that pops its least element by the elements' own CompareTo.
using System;
using System.Collections.Generic;

namespace Discord
{
    /// <summary>
    /// A min-heap in a list: the element at i is never greater than its children at 2i+1 and 2i+2,
    /// so the least sits at 0; equal elements come out in no fixed order.
    /// </summary>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private List<T> m_Heap = new List<T>();

        public int Count { get { return m_Heap.Count; } }

        public void Add(T item)
        {
            m_Heap.Add(item);
            // Sift up: adding 1 to [2,5,3] places it at 3, whose parent (3-1)/2 = 1 holds 5, so
            // they swap; then parent 0 holds 2, swap again, giving [1,2,3,5].
            int child = m_Heap.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (m_Heap[child].CompareTo(m_Heap[parent]) >= 0)
                    break;
                Swap(child, parent);
                child = parent;
            }
        }

        public T Peek()
        {
            // An empty queue throws ArgumentOutOfRangeException here and in Pop.
            return m_Heap[0];
        }

        public T Pop()
        {
            T top = m_Heap[0];
            int last = m_Heap.Count - 1;
            // The last element moves to the root and sinks toward its smaller child; with one
            // element it overwrites itself and is removed, leaving an empty list.
            m_Heap[0] = m_Heap[last];
            m_Heap.RemoveAt(last);

            int parent = 0;
            while (true)
            {
                int least = parent;
                int left = parent * 2 + 1;
                int right = left + 1;
                if (left < m_Heap.Count && m_Heap[left].CompareTo(m_Heap[least]) < 0)
                    least = left;
                if (right < m_Heap.Count && m_Heap[right].CompareTo(m_Heap[least]) < 0)
                    least = right;
                if (least == parent)
                    break;
                Swap(parent, least);
                parent = least;
            }
            return top;
        }

        private void Swap(int a, int b)
        {
            T temp = m_Heap[a];
            m_Heap[a] = m_Heap[b];
            m_Heap[b] = temp;
        }
    }
}
