// Project types: a cast hit with its distance along the cast, and a sort of such hits by distance.
using System.Collections.Generic;
using UnityEngine;

namespace RaycastExtensions
{
    public class ExtendedHitInfo
    {
        public float m_Distance;
        public Vector3 m_Normal;
        public Vector3 m_Point;
        public RaycastHit m_Hit;
    }

    /// <summary>
    /// Nearest first.
    /// </summary>
    public class HitSortOnDistanceLowest : IComparer<ExtendedHitInfo>
    {
        public int Compare(ExtendedHitInfo a, ExtendedHitInfo b)
        {
            return a.m_Distance.CompareTo(b.m_Distance);
        }
    }
}
