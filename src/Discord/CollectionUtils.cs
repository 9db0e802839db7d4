// Project type: collection helpers.
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Sorts components nearest first by their transform's distance from a point.
        /// </summary>
        public class ComponentDistanceComparer<T> : IComparer<T> where T : Component
        {
            private Vector3 m_From;

            public ComponentDistanceComparer(Vector3 from)
            {
                m_From = from;
            }

            public int Compare(T a, T b)
            {
                return (a.transform.position - m_From).sqrMagnitude.CompareTo((b.transform.position - m_From).sqrMagnitude);
            }
        }
    }
}
