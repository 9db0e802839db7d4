using System.Collections.Generic;

/// <summary>
/// Pairs come one at a time from GetPair, so the call order must be Clear, AddElement for each
/// object, Terminate, then GetPair until it returns false.
/// </summary>
public class SingleAxisBroadphase
{
    CompareOnLow m_LowElementComparer = new CompareOnLow();

    /// <summary>
    /// Used by Terminate so the sweep visits elements by ascending low value.
    /// </summary>
    class CompareOnLow : IComparer<BPelement>
    {
        public int Compare(BPelement x, BPelement y)
        {
            return x.m_LowValue.CompareTo(y.m_LowValue);
        }
    }
    class CompareOnHigh : IComparer<BPelement>
    {
        public int Compare(BPelement x, BPelement y)
        {
            return x.m_HighValue.CompareTo(y.m_HighValue);
        }
    }

    // A broadphase collision element. Represents an extent along the sweep axis.
    class BPelement
    {
        public float m_LowValue;
        public float m_HighValue;
        public int m_ObjectID;
        public void Set(float low, float high, int id)
        {
            m_LowValue = low;
            m_HighValue = high;
            m_ObjectID = id;
        }
    }

    // Output pair of collided elements
    public class BPpair
    {
        public int m_Object1ID;
        public int m_Object2ID;
    }

    // A list of all elements which need checking for collisions against other elements which overlap them.
    // This will be sorted from low to high
    List<BPelement> m_SweepList;

    // The elements still overlapping the sweep, ordered by their high values.
    List<BPelement> m_ActiveList;

    // A list of all elements which have been added. Simply to map them to a static array
    List<BPelement> m_ElementList;

    /// <summary>
    /// Index of the next preallocated element; adding more than the constructor capacity throws on
    /// the indexer.
    /// </summary>
    int m_NextFreeElement;

    // The single axis sweep and prune broadphase class. Sweeps through active elements and pairs up overlapping sweeped elements.
    public SingleAxisBroadphase(int capacity)
    {
        m_SweepList = new List<BPelement>(capacity);
        m_ActiveList = new List<BPelement>();
        m_ElementList = new List<BPelement>(capacity);

        // Add capacity elements
        for (int i = 0; i < capacity; i++)
        {
            m_ElementList.Add(new BPelement());
        }
    }

    /// <summary>
    /// The preallocated elements are kept and reused, so Clear does not allocate.
    /// </summary>
    public void Clear()
    {
        m_SweepList.Clear();
        m_ActiveList.Clear();

        m_Current = null;
        m_NextSweep = 0;
        m_NextActive = 0;
        m_NextFreeElement = 0;
    }

    // Add a new element to the broadphase.
    public void AddElement(float low, float high, int id)
    {
        // Set up its parameters
        m_ElementList[m_NextFreeElement].Set(low, high, id);

        // And add it to the sweeping list
        m_SweepList.Add(m_ElementList[m_NextFreeElement]);
        // IDs are not checked, so the same ID added twice can be paired with itself.
        m_NextFreeElement++;
    }

    // Once we're done adding objects to the broadphase we need to sort the sweeping list.
    public void Terminate()
    {
        // The sweeping list must be sorted. After sorting the rest of the algorithm becomes very simple.
        m_SweepList.Sort(m_LowElementComparer);
    }

    BPelement m_Current;
    int m_NextSweep;
    int m_NextActive;

    // Get the next collided pair of elements
    // This algorithm uses a sweep and prune algorithm along a single axis. This axis should be chosen based on the state of the world. For example 
    // if objects were spread mostly along the Z axis you should use that.
    public bool GetPair(ref BPpair pair)
    {
        // Purpose: Sweep and prune algorithm.
        // Explanation: Check the element in the sweep list against all the elements in the active list, which overlap it.
        // Start with an empty current element, which we know to be false and use it to get the next element.

        while (m_Current == null || m_NextActive >= m_ActiveList.Count)
        {
            // Each sweep element is taken in low order, and active entries whose high is below its
            // low can no longer overlap it or any later element.
            if (m_Current == null)
            {
                // The sweeps are all out,  we are done. Return false signifying there is no next pair
                if (m_NextSweep >= m_SweepList.Count)
                    return false;

                // Get the next sweep which will move through the enabled list
                m_Current = m_SweepList[m_NextSweep];
                m_NextSweep++;

                // Start from the beginning of the active list
                m_NextActive = 0;

                // Remove any objects from active list which no longer intersect the current sweep. This means they do not have any sweep in their life time any more.
                while (m_ActiveList.Count > 0 && m_ActiveList[0].m_HighValue < m_Current.m_LowValue)
                {
                    // Only the front is pruned, so the active list must stay sorted by high value
                    // for this to remove every expired entry.
                    m_ActiveList.RemoveAt(0);
                }
            }

            // Put the current overlapping sweep into the active list.
            if (m_NextActive >= m_ActiveList.Count)
            {
                int last = m_ActiveList.Count;

                // Step through active list starting from the end, until high is greater than current high
                int insertionpos;
                // Searching from the end finds the insertion spot that keeps the active list
                // sorted by high value.
                for (insertionpos = last; insertionpos > 0 && m_ActiveList[insertionpos - 1].m_HighValue > m_Current.m_HighValue; insertionpos--)
                {
                }

                if (insertionpos == last)
                {
                    // add at the end
                    m_ActiveList.Add(m_Current);
                }
                else
                {
                    // insert in appropriate place
                    m_ActiveList.Insert(insertionpos, m_Current);
                }

                // write NULL for current so we'll fall out next time.
                m_Current = null;
            }
        }

        // We have an "overlap" when current's low is <= list item's high and current's high is >= list item's low
        if (m_NextActive < m_ActiveList.Count)
        {
            // Reached only when m_Current is set and entries remain, so every active entry is
            // paired with the current element.
            pair.m_Object1ID = m_Current.m_ObjectID;
            pair.m_Object2ID = m_ActiveList[m_NextActive].m_ObjectID;
            m_NextActive++;
            return true;
        }
        return false;
    }
}
