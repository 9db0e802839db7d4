// Project type: shared vector constants and vector helpers (some usable as extension methods).
using UnityEngine;

namespace Discord
{
    public static class VectorUtils
    {
        public static readonly Vector3 zero3 = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 one3 = new Vector3(1f, 1f, 1f);
        public static readonly Vector3 up3 = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 down3 = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 right3 = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 forward3 = new Vector3(0f, 0f, 1f);
        public static readonly Vector2 zero2 = new Vector2(0f, 0f);
        public static readonly Vector2 up2 = new Vector2(0f, 1f);

        /// <summary>
        /// Removes the part of v along the normal; the normal need not be unit length.
        /// </summary>
        public static Vector3 ProjectOntoPlane(this Vector3 v, Vector3 normal)
        {
            float lengthSq = Vector3.Dot(normal, normal);
            if (lengthSq < 1e-12f)
                return v;
            return v - normal * (Vector3.Dot(v, normal) / lengthSq);
        }

        /// <summary>
        /// The part of v along the direction; the direction need not be unit length.
        /// </summary>
        public static Vector3 ProjectOntoDirection(Vector3 v, Vector3 direction)
        {
            float lengthSq = Vector3.Dot(direction, direction);
            if (lengthSq < 1e-12f)
                return zero3;
            return direction * (Vector3.Dot(v, direction) / lengthSq);
        }

        /// <summary>
        /// Unit length, or zero for a vector too short to normalise.
        /// </summary>
        public static Vector3 SafeNormalize(this Vector3 v)
        {
            float length = v.magnitude;
            if (length < 1e-6f)
                return zero3;
            return v / length;
        }

        public static Quaternion SafeLookRotation(Vector3 forward)
        {
            return SafeLookRotation(forward, up3);
        }

        /// <summary>
        /// Identity for a zero direction; a direction along up is turned about another axis.
        /// </summary>
        public static Quaternion SafeLookRotation(Vector3 forward, Vector3 up)
        {
            if (forward.sqrMagnitude < 1e-12f)
                return Quaternion.identity;
            if (Vector3.Cross(forward, up).sqrMagnitude < 1e-12f * forward.sqrMagnitude)
                up = Mathf.Abs(forward.normalized.z) < 0.9f ? forward3 : right3;
            return Quaternion.LookRotation(forward, up);
        }

        /// <summary>
        /// Moves each axis toward the target by at most that axis of maxDelta.
        /// </summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, Vector3 maxDelta)
        {
            return new Vector3(Mathf.MoveTowards(current.x, target.x, maxDelta.x),
                               Mathf.MoveTowards(current.y, target.y, maxDelta.y),
                               Mathf.MoveTowards(current.z, target.z, maxDelta.z));
        }

        /// <summary>
        /// Catmull-Rom: runs from p1 at t = 0 to p2 at t = 1, with p0 and p3 shaping the tangents.
        /// </summary>
        public static Vector3 CubicHermite(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            Vector3 m1 = (p2 - p0) * 0.5f;
            Vector3 m2 = (p3 - p1) * 0.5f;
            return p1 * (2f * t3 - 3f * t2 + 1f) + m1 * (t3 - 2f * t2 + t)
                 + p2 * (-2f * t3 + 3f * t2) + m2 * (t3 - t2);
        }

        /// <summary>
        /// Turns from one direction to the other by blending heading about the vertical (the short
        /// way round) and pitch separately, so the result never rolls; the result is unit length.
        /// </summary>
        public static Vector3 FlatSlerp(Vector3 from, Vector3 to, float t)
        {
            float fromSpin = 0f, fromPitch = 0f, toSpin = 0f, toPitch = 0f;
            MathUtils.CalcAnglesFromDir(from, ref fromSpin, ref fromPitch);
            MathUtils.CalcAnglesFromDir(to, ref toSpin, ref toPitch);
            t = Mathf.Clamp01(t);
            float spin = fromSpin + MathUtils.CalcMinAngleDif(fromSpin, toSpin) * t;
            float pitch = Mathf.Lerp(fromPitch, toPitch, t);
            return MathUtils.CalcDirFromAngles(spin, pitch);
        }

        public static float DistanceSq(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }

        public static float DistanceSq(Vector4 a, Vector4 b)
        {
            return (a - b).sqrMagnitude;
        }

        public static float SquaredMagnitudeXZ(Vector3 v)
        {
            return v.x * v.x + v.z * v.z;
        }

        /// <summary>
        /// Shortens v to maxLength if it is longer; direction is kept.
        /// </summary>
        public static void LimitLength(ref Vector3 v, float maxLength)
        {
            float lengthSq = v.sqrMagnitude;
            if (lengthSq > maxLength * maxLength)
            {
                v *= maxLength / Mathf.Sqrt(lengthSq);
            }
        }
    }
}
