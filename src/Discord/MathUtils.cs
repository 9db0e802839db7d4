// Project type: angle, wrap, line and triangle maths shared by cameras, splines and mesh tools.
using UnityEngine;

namespace Discord
{
    public static class MathUtils
    {
        public const float TWO_PI = Mathf.PI * 2f;

        /// <summary>
        /// Spin is the heading about +Y in radians (0 along +Z, positive toward +X); pitch is the
        /// elevation in radians, positive upward. Inverse of CalcDirFromAngles.
        /// </summary>
        public static void CalcAnglesFromDir(Vector3 dir, ref float spin, ref float pitch)
        {
            spin = System.MathF.Atan2(dir.x, dir.z);
            pitch = System.MathF.Atan2(dir.y, Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z));
        }

        /// <summary>
        /// The unit direction for a spin and pitch in radians.
        /// </summary>
        public static Vector3 CalcDirFromAngles(float spin, float pitch)
        {
            float flat = Mathf.Cos(pitch);
            return new Vector3(Mathf.Sin(spin) * flat, Mathf.Sin(pitch), Mathf.Cos(spin) * flat);
        }

        /// <summary>
        /// The signed shortest turn in radians from one angle to another, in [-PI, PI).
        /// </summary>
        public static float CalcMinAngleDif(float from, float to)
        {
            return CycleFence(to - from, -Mathf.PI, Mathf.PI);
        }

        /// <summary>
        /// Wraps v into [min, max).
        /// </summary>
        public static int CycleFence(int v, int min, int max)
        {
            int range = max - min;
            int offset = (v - min) % range;
            if (offset < 0)
                offset += range;
            return min + offset;
        }

        /// <summary>
        /// Wraps v into [min, max).
        /// </summary>
        public static float CycleFence(float v, float min, float max)
        {
            float range = max - min;
            float wrapped = v - range * Mathf.Floor((v - min) / range);
            return wrapped >= max ? min : wrapped;
        }

        public static float Frac(float v)
        {
            return v - Mathf.Floor(v);
        }

        /// <summary>
        /// The point of segment a-b nearest to p; returns its ratio along the segment, 0 at a and 1
        /// at b.
        /// </summary>
        public static float NearpointOnLine(Vector3 a, Vector3 b, Vector3 p, out Vector3 near)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            float ratio = lengthSq > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq) : 0f;
            near = a + ab * ratio;
            return ratio;
        }

        /// <summary>
        /// The transform's world position and rotation without its scale.
        /// </summary>
        public static Matrix4x4 LocalToWorldNormalised(Transform transform)
        {
            Quaternion q = transform.rotation;
            Vector3 x = q * VectorUtils.right3;
            Vector3 y = q * VectorUtils.up3;
            Vector3 z = q * VectorUtils.forward3;
            Vector3 p = transform.position;
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = x.x; m.m01 = y.x; m.m02 = z.x; m.m03 = p.x;
            m.m10 = x.y; m.m11 = y.y; m.m12 = z.y; m.m13 = p.y;
            m.m20 = x.z; m.m21 = y.z; m.m22 = z.z; m.m23 = p.z;
            return m;
        }

        /// <summary>
        /// Unit normal by the winding a, b, c (left-handed, as the engine's); zero for a degenerate
        /// triangle.
        /// </summary>
        public static Vector3 TriangleNormal(Vector3 a, Vector3 b, Vector3 c)
        {
            return Vector3.Cross(b - a, c - a).SafeNormalize();
        }

        public static float TriangleArea(Vector3 a, Vector3 b, Vector3 c)
        {
            return Vector3.Cross(b - a, c - a).magnitude * 0.5f;
        }

        /// <summary>
        /// Largest minus smallest interior angle in radians: 0 for an equilateral triangle, toward
        /// PI for a sliver.
        /// </summary>
        public static float AngleRangeRads(Vector3 a, Vector3 b, Vector3 c)
        {
            float angleA = Angle(b - a, c - a);
            float angleB = Angle(a - b, c - b);
            float angleC = Mathf.PI - angleA - angleB;
            return Mathf.Max(angleA, Mathf.Max(angleB, angleC)) - Mathf.Min(angleA, Mathf.Min(angleB, angleC));
        }

        /// <summary>
        /// 0 for an equilateral triangle, 1 for one with no area: one minus the area over the area
        /// of an equilateral triangle with the same sum of squared edges.
        /// </summary>
        public static float FlatnessScore(Vector3 a, Vector3 b, Vector3 c)
        {
            float edgesSq = (b - a).sqrMagnitude + (c - b).sqrMagnitude + (a - c).sqrMagnitude;
            if (edgesSq <= 0f)
                return 1f;
            return 1f - Mathf.Clamp01(4f * Mathf.Sqrt(3f) * TriangleArea(a, b, c) / edgesSq);
        }

        public static float ShortestEdgeLength(Vector3 a, Vector3 b, Vector3 c)
        {
            return Mathf.Sqrt(Mathf.Min((b - a).sqrMagnitude, Mathf.Min((c - b).sqrMagnitude, (a - c).sqrMagnitude)));
        }

        /// <summary>
        /// True when the quad q0-q1-q2-q3, taken in that order around its edge, turns the same way
        /// at every corner seen along the normal.
        /// </summary>
        public static bool IsConvexQuad(Vector3 q0, Vector3 q1, Vector3 q2, Vector3 q3, Vector3 normal)
        {
            float t0 = Vector3.Dot(Vector3.Cross(q1 - q0, q2 - q1), normal);
            float t1 = Vector3.Dot(Vector3.Cross(q2 - q1, q3 - q2), normal);
            float t2 = Vector3.Dot(Vector3.Cross(q3 - q2, q0 - q3), normal);
            float t3 = Vector3.Dot(Vector3.Cross(q0 - q3, q1 - q0), normal);
            return (t0 > 0f && t1 > 0f && t2 > 0f && t3 > 0f) || (t0 < 0f && t1 < 0f && t2 < 0f && t3 < 0f);
        }

        /// <summary>
        /// Segment against triangle, from either side; on a hit the point is written to hit.
        /// </summary>
        public static bool TriangleIntersection(Vector3 rayStart, Vector3 rayEnd, Vector3 v0, Vector3 v1, Vector3 v2, ref Vector3 hit)
        {
            Vector3 dir = rayEnd - rayStart;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            Vector3 p = Vector3.Cross(dir, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f)
                return false;

            float inv = 1f / det;
            Vector3 s = rayStart - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
                return false;

            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(dir, q) * inv;
            if (v < 0f || u + v > 1f)
                return false;

            float t = Vector3.Dot(e2, q) * inv;
            if (t < 0f || t > 1f)
                return false;

            hit = rayStart + dir * t;
            return true;
        }

        private static float Angle(Vector3 a, Vector3 b)
        {
            float lengths = Mathf.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
            if (lengths <= 0f)
                return 0f;
            return Mathf.Acos(Mathf.Clamp(Vector3.Dot(a, b) / lengths, -1f, 1f));
        }
    }
}
