// Stand-in for the Unity engine: colliders (sphere, box, capsule, mesh by its bounds) and their world-space shape maths.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's colliders. Each one is reduced to a world-space ShapeMath.Shape: spheres
	/// and capsules become a segment swept by a scaled radius, and boxes and meshes become an
	/// oriented box with scaled half-extents. ShapeMath then uses that shape for bounds, closest
	/// points, ray and swept casts, and box overlap tests.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World-space axis-aligned bounds of the shape.</summary>
		public Bounds bounds
		{
			get
			{
				ShapeMath.Shape s;
				if (!GetWorldShape(out s)) return new Bounds(transform.position, Vector3.zero);
				return ShapeMath.Aabb(s);
			}
		}

		internal virtual bool GetWorldShape(out ShapeMath.Shape shape)
		{
			shape = default(ShapeMath.Shape);
			return false;
		}

		internal static Vector3 AbsScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override bool GetWorldShape(out ShapeMath.Shape shape)
		{
			Vector3 s = AbsScale(transform);
			Vector3 c = transform.TransformPoint(m_Center);
			shape = ShapeMath.Capsule(c, c, m_Radius * Math.Max(s.x, Math.Max(s.y, s.z)));
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = new Vector3(1f, 1f, 1f);

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		internal override bool GetWorldShape(out ShapeMath.Shape shape)
		{
			Vector3 s = AbsScale(transform);
			shape = ShapeMath.Box(transform.TransformPoint(m_Center), transform.rotation,
				new Vector3(m_Size.x * s.x, m_Size.y * s.y, m_Size.z * s.z) * 0.5f);
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;
		[SerializeField] float m_Height = 2f;
		[SerializeField] int m_Direction = 1;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		/// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
		public int direction { get { return m_Direction; } set { m_Direction = value; } }

		internal override bool GetWorldShape(out ShapeMath.Shape shape)
		{
			Vector3 s = AbsScale(transform);
			float along = m_Direction == 0 ? s.x : m_Direction == 2 ? s.z : s.y;
			float across = m_Direction == 0 ? Math.Max(s.y, s.z) : m_Direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z);
			Vector3 local = m_Direction == 0 ? new Vector3(1f, 0f, 0f) : m_Direction == 2 ? new Vector3(0f, 0f, 1f) : new Vector3(0f, 1f, 0f);
			float r = m_Radius * across;
			float half = Math.Max(0f, m_Height * along * 0.5f - r);
			Vector3 c = transform.TransformPoint(m_Center);
			Vector3 axis = transform.rotation * local;
			shape = ShapeMath.Capsule(c - axis * half, c + axis * half, r);
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		[SerializeField] Mesh m_SharedMesh;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

		// The mesh is tested through its local bounds, as a box.
		internal override bool GetWorldShape(out ShapeMath.Shape shape)
		{
			shape = default(ShapeMath.Shape);
			if (m_SharedMesh == null) return false;
			Bounds b = m_SharedMesh.bounds;
			Vector3 s = AbsScale(transform);
			Vector3 e = b.extents;
			shape = ShapeMath.Box(transform.TransformPoint(b.center), transform.rotation, new Vector3(e.x * s.x, e.y * s.y, e.z * s.z));
			return true;
		}
	}

	/// <summary>World shapes: a segment A-B swept by Radius (sphere when A == B), or an oriented box.</summary>
	internal static class ShapeMath
	{
		internal struct Shape
		{
			public bool IsBox;
			public Vector3 A, B;
			public float Radius;
			public Vector3 Center, X, Y, Z, Half;
		}

		internal static Shape Capsule(Vector3 a, Vector3 b, float radius)
		{
			Shape s = new Shape();
			s.A = a; s.B = b; s.Radius = radius;
			s.Center = (a + b) * 0.5f;
			return s;
		}

		internal static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			Shape s = new Shape();
			s.IsBox = true;
			s.Center = center;
			s.X = rotation * new Vector3(1f, 0f, 0f);
			s.Y = rotation * new Vector3(0f, 1f, 0f);
			s.Z = rotation * new Vector3(0f, 0f, 1f);
			s.Half = half;
			return s;
		}

		internal static Vector3 Centre(Shape s) { return s.Center; }

		static Vector3 Axis(Shape s, int i) { return i == 0 ? s.X : i == 1 ? s.Y : s.Z; }
		static float Comp(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		static Vector3 Unit(Vector3 v) { float m = v.magnitude; return m > 1e-9f ? v / m : Vector3.zero; }

		internal static Bounds Aabb(Shape s)
		{
			Vector3 ext;
			if (s.IsBox)
			{
				ext = new Vector3(0f, 0f, 0f);
				for (int i = 0; i < 3; i++)
				{
					Vector3 a = Axis(s, i) * Comp(s.Half, i);
					ext = ext + new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
				}
				return new Bounds(s.Center, ext * 2f);
			}
			Vector3 d = (s.B - s.A) * 0.5f;
			ext = new Vector3(Math.Abs(d.x) + s.Radius, Math.Abs(d.y) + s.Radius, Math.Abs(d.z) + s.Radius);
			return new Bounds(s.Center, ext * 2f);
		}

		static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f) return a;
			float t = Math.Max(0f, Math.Min(1f, Vector3.Dot(p - a, ab) / len2));
			return a + ab * t;
		}

		static Vector3 ClosestOnBox(Shape s, Vector3 p)
		{
			Vector3 d = p - s.Center;
			Vector3 q = s.Center;
			for (int i = 0; i < 3; i++)
			{
				float h = Comp(s.Half, i);
				float v = Math.Max(-h, Math.Min(h, Vector3.Dot(d, Axis(s, i))));
				q = q + Axis(s, i) * v;
			}
			return q;
		}

		static Vector3 ClosestOnCore(Shape s, Vector3 p)
		{
			return s.IsBox ? ClosestOnBox(s, p) : ClosestOnSegment(s.A, s.B, p);
		}

		/// <summary>Distance from p to the shape's core (segment or box); the shape surface is Radius further out.</summary>
		internal static float CoreDistance(Shape s, Vector3 p)
		{
			return (p - ClosestOnCore(s, p)).magnitude;
		}

		/// <summary>Closest point of the solid shape to p (p itself when inside).</summary>
		internal static Vector3 ClosestPoint(Shape s, Vector3 p)
		{
			Vector3 q = ClosestOnCore(s, p);
			Vector3 d = p - q;
			float m = d.magnitude;
			if (m <= s.Radius) return p;
			return q + d * (s.Radius / m);
		}

		// ---- casts: a ray (o, unit d) against the shape grown by r ----

		internal static bool Sweep(Shape s, Vector3 o, Vector3 d, float r, out float t, out Vector3 n, out bool inside)
		{
			float R = s.Radius + r;
			inside = CoreDistance(s, o) <= R;
			t = 0f; n = Vector3.zero;
			if (inside) return true;
			if (!s.IsBox) return RayCapsule(s.A, s.B, R, o, d, out t, out n);
			if (R <= 0f) return RayBox(s, s.Half, o, d, out t, out n);
			// A rounded box is the union of the box grown along each axis alone and the twelve edge capsules.
			bool any = false;
			t = float.PositiveInfinity;
			for (int k = 0; k < 3; k++)
			{
				Vector3 half = s.Half + new Vector3(k == 0 ? R : 0f, k == 1 ? R : 0f, k == 2 ? R : 0f);
				float tk; Vector3 nk;
				if (RayBox(s, half, o, d, out tk, out nk) && tk < t) { t = tk; n = nk; any = true; }
				int i = (k + 1) % 3, j = (k + 2) % 3;
				for (int si = -1; si <= 1; si += 2)
				{
					for (int sj = -1; sj <= 1; sj += 2)
					{
						Vector3 mid = s.Center + Axis(s, i) * (si * Comp(s.Half, i)) + Axis(s, j) * (sj * Comp(s.Half, j));
						Vector3 ext = Axis(s, k) * Comp(s.Half, k);
						if (RayCapsule(mid - ext, mid + ext, R, o, d, out tk, out nk) && tk < t) { t = tk; n = nk; any = true; }
					}
				}
			}
			return any;
		}

		static bool RayBox(Shape s, Vector3 half, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			n = Vector3.zero; t = 0f;
			Vector3 rel = o - s.Center;
			for (int i = 0; i < 3; i++)
			{
				Vector3 ax = Axis(s, i);
				float h = Comp(half, i);
				float ro = Vector3.Dot(rel, ax), rd = Vector3.Dot(d, ax);
				if (Math.Abs(rd) < 1e-9f)
				{
					if (Math.Abs(ro) > h) return false;
					continue;
				}
				float t1 = (-h - ro) / rd, t2 = (h - ro) / rd;
				Vector3 n1 = -ax;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n1 = ax; }
				if (t1 > tmin) { tmin = t1; n = n1; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			t = tmin;
			return true;
		}

		static bool RaySphere(Vector3 c, float R, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			t = 0f; n = Vector3.zero;
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d);
			float cc = Vector3.Dot(m, m) - R * R;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) return false;
			n = Unit(o + d * t - c);
			return true;
		}

		static bool RayCapsule(Vector3 a, Vector3 b, float R, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			bool any = RaySphere(a, R, o, d, out t, out n);
			float t2; Vector3 n2;
			if (RaySphere(b, R, o, d, out t2, out n2) && (!any || t2 < t)) { t = t2; n = n2; any = true; }
			Vector3 ab = b - a;
			float len = ab.magnitude;
			if (len < 1e-9f) return any;
			Vector3 u = ab / len;
			Vector3 m = o - a;
			Vector3 dp = d - u * Vector3.Dot(d, u);
			Vector3 mp = m - u * Vector3.Dot(m, u);
			float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - R * R;
			if (qa < 1e-12f) return any;
			float disc = qb * qb - qa * qc;
			if (disc < 0f) return any;
			float tc = (-qb - (float)Math.Sqrt(disc)) / qa;
			if (tc < 0f) return any;
			float along = Vector3.Dot(m + d * tc, u);
			if (along < 0f || along > len) return any;
			if (!any || tc < t)
			{
				t = tc;
				n = Unit(o + d * tc - (a + u * along));
				any = true;
			}
			return any;
		}

		// ---- overlap with an oriented box ----

		internal static bool OverlapsBox(Shape s, Shape box)
		{
			if (s.IsBox) return BoxesOverlap(s, box);
			// Distance from a point moving along the segment to a convex box is convex: ternary search.
			float lo = 0f, hi = 1f;
			for (int it = 0; it < 60; it++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (CoreDistance(box, Lerp(s.A, s.B, m1)) <= CoreDistance(box, Lerp(s.A, s.B, m2))) hi = m2; else lo = m1;
			}
			float best = Math.Min(CoreDistance(box, Lerp(s.A, s.B, (lo + hi) * 0.5f)), Math.Min(CoreDistance(box, s.A), CoreDistance(box, s.B)));
			return best <= s.Radius;
		}

		static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

		static bool BoxesOverlap(Shape p, Shape q)
		{
			Vector3 delta = q.Center - p.Center;
			for (int i = 0; i < 15; i++)
			{
				Vector3 L;
				if (i < 3) L = Axis(p, i);
				else if (i < 6) L = Axis(q, i - 3);
				else
				{
					L = Vector3.Cross(Axis(p, (i - 6) / 3), Axis(q, (i - 6) % 3));
					if (L.sqrMagnitude < 1e-10f) continue;
				}
				float rp = 0f, rq = 0f;
				for (int k = 0; k < 3; k++)
				{
					rp += Math.Abs(Vector3.Dot(Axis(p, k), L)) * Comp(p.Half, k);
					rq += Math.Abs(Vector3.Dot(Axis(q, k), L)) * Comp(q.Half, k);
				}
				if (Math.Abs(Vector3.Dot(delta, L)) > rp + rq + 1e-6f) return false;
			}
			return true;
		}
	}
}
