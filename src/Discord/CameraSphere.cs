/*
 * A position-and-radius sphere that grows to enclose added spheres or points; it is marked
 * obsolete in favour of DSphere.
 */
using UnityEngine;
using System;

#pragma warning disable 0414

namespace Discord
{
    [Serializable]
    [Obsolete("Deprecated, use DSphere instead")]
    public struct CameraSphere
    {
        public Vector3 position;
        public float radius;

        public CameraSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }

        public CameraSphere(CameraSphere src)
        {
            position = src.position;
            radius = src.radius;
        }

        public float radiusSq
        {
            get { return radius * radius; }
        }

        /// <summary>
        /// Centres closer than about 0.03 keep the larger radius, and a sphere inside the other
        /// keeps the outer one. Otherwise the result spans from the far side of this sphere to the
        /// far side of the added one: radius 1 at x 0 plus radius 1 at x 4 gives bounds -1 to 5, so
        /// centre 2 and radius 3.
        /// </summary>
        public void Add(CameraSphere sphere)
        {
            Vector3 diff = sphere.position - position;

            if (diff.sqrMagnitude > 0.001f)
            {
                float centerDistance = diff.magnitude;

                if (centerDistance + sphere.radius < radius)
                {
                    return;
                }

                if (centerDistance + radius < sphere.radius)
                {
                    position = sphere.position;
                    radius = sphere.radius;
                    return;
                }

                diff = diff.normalized;

                Vector3 minBound = position - diff * radius;
                Vector3 maxBound = sphere.position + diff * sphere.radius;

                position = (maxBound + minBound) * 0.5f;
                radius = (maxBound - minBound).magnitude * 0.5f;
            }
            else
            {
                radius = Mathf.Max(sphere.radius, radius);
            }
        }

        /// <summary>
        /// A point is added as a zero-radius sphere.
        /// </summary>
        public void Add(Vector3 point)
        {
            Add(new CameraSphere(point, 0.0f));
        }

        public void Add(Vector3[] points)
        {
            int pointCount = points.Length;

            for (int i = 0; i < pointCount; i++)
            {
                Vector3 point = points[i];
                Add(new CameraSphere(point, 0.0f));
            }
        }
    }
}

#pragma warning restore 0414
