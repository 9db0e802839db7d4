// Stand-in for the Unity engine: physics queries (ray, sphere, overlap), body stepping and contact messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public struct RaycastHit
	{
		Collider m_Collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } internal set { m_Collider = value; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null) return body.transform;
				return m_Collider != null ? m_Collider.transform : null;
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public ContactPoint[] contacts { get; internal set; }
		public Vector3 impulse { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		// ---- queries ----

		static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (c == null || !c.enabled) return false;
			if (((1 << c.gameObject.layer) & layerMask) == 0) return false;
			return !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
		}

		static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (Accept(c, layerMask, q)) list.Add(c);
			}
			return list;
		}

		// Sweeps a sphere of radius (0 for a ray) and gathers every hit; a ray starting inside a collider ignores it,
		// a sphere starting in contact reports distance 0.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-12f) return hits;
			Vector3 dir = direction / len;
			foreach (Collider c in Candidates(layerMask, q))
			{
				ShapeMath.Shape s;
				if (!c.GetWorldShape(out s)) continue;
				float t; Vector3 n; bool inside;
				if (!ShapeMath.Sweep(s, origin, dir, radius, out t, out n, out inside)) continue;
				if (inside && radius <= 0f) continue;
				if (t > maxDistance) continue;
				RaycastHit hit = new RaycastHit();
				hit.collider = c;
				if (inside)
				{
					hit.distance = 0f;
					hit.normal = -dir;
					hit.point = ShapeMath.ClosestPoint(s, origin);
				}
				else
				{
					hit.distance = t;
					hit.normal = n;
					hit.point = origin + dir * t - n * radius;
				}
				hits.Add(hit);
			}
			return hits;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			if (hits.Count == 0) return false;
			hitInfo = hits[0];
			for (int i = 1; i < hits.Count; i++)
			{
				if (hits[i].distance < hitInfo.distance) hitInfo = hits[i];
			}
			return true;
		}

		static int Fill(List<RaycastHit> hits, RaycastHit[] results)
		{
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Nearest(Cast(start, 0f, d, d.magnitude, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		}

		public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
		}

		public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(Cast(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int n = 0;
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				if (n >= results.Length) break;
				ShapeMath.Shape s;
				if (!c.GetWorldShape(out s)) continue;
				if (ShapeMath.CoreDistance(s, position) <= radius + s.Radius) results[n++] = c;
			}
			return n;
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			ShapeMath.Shape box = ShapeMath.Box(center, orientation, halfExtents);
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				ShapeMath.Shape s;
				if (!c.GetWorldShape(out s)) continue;
				if (ShapeMath.OverlapsBox(s, box)) found.Add(c);
			}
			return found.ToArray();
		}

		// ---- stepping ----

		internal static void Simulate(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				body.Step(dt);
			}
		}

		// ---- contacts ----

		enum ContactState { New, Active, Ending }

		class Contact
		{
			public Collider A, B;
			public ContactState State;
		}

		static readonly List<Contact> s_Contacts = new List<Contact>();

		static Contact FindContact(Collider a, Collider b)
		{
			foreach (Contact c in s_Contacts)
			{
				if ((ReferenceEquals(c.A, a) && ReferenceEquals(c.B, b)) || (ReferenceEquals(c.A, b) && ReferenceEquals(c.B, a))) return c;
			}
			return null;
		}

		/// <summary>Begins a contact: Enter at the next fixed step, Stay at each later one.</summary>
		public static void Touch(Collider a, Collider b)
		{
			Contact c = FindContact(a, b);
			if (c == null) s_Contacts.Add(new Contact { A = a, B = b, State = ContactState.New });
			else if (c.State == ContactState.Ending) c.State = ContactState.Active;
		}

		/// <summary>Ends a contact: Exit at the next fixed step (nothing if it never entered).</summary>
		public static void Separate(Collider a, Collider b)
		{
			Contact c = FindContact(a, b);
			if (c == null) return;
			if (c.State == ContactState.New) s_Contacts.Remove(c);
			else c.State = ContactState.Ending;
		}

		internal static void SendContactMessages()
		{
			Contact[] contacts = s_Contacts.ToArray();
			foreach (Contact c in contacts)
			{
				if (c.A == null || c.B == null)
				{
					s_Contacts.Remove(c);
					continue;
				}
				string phase = c.State == ContactState.New ? "Enter" : c.State == ContactState.Active ? "Stay" : "Exit";
				if (c.State == ContactState.Ending) s_Contacts.Remove(c);
				else c.State = ContactState.Active;
				if (!c.A.enabled || !c.B.enabled || !c.A.gameObject.activeInHierarchy || !c.B.gameObject.activeInHierarchy) continue;
				bool trigger = c.A.isTrigger || c.B.isTrigger;
				Deliver(c.A, c.B, phase, trigger);
				Deliver(c.B, c.A, phase, trigger);
			}
		}

		static void Deliver(Collider self, Collider other, string phase, bool trigger)
		{
			object arg = trigger ? (object)other : MakeCollision(self, other);
			string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
			self.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject)
			{
				body.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			Rigidbody a = self.attachedRigidbody;
			Rigidbody b = other.attachedRigidbody;
			Vector3 va = a != null ? a.velocity : Vector3.zero;
			Vector3 vb = b != null ? b.velocity : Vector3.zero;
			bool da = a != null && !a.isKinematic;
			bool db = b != null && !b.isKinematic;
			float m = da && db ? a.mass * b.mass / (a.mass + b.mass) : da ? a.mass : db ? b.mass : 0f;

			ShapeMath.Shape ss, os;
			Vector3 selfCentre = self.transform.position;
			if (self.GetWorldShape(out ss)) selfCentre = ShapeMath.Centre(ss);
			Vector3 point = other.transform.position;
			if (other.GetWorldShape(out os)) point = ShapeMath.ClosestPoint(os, selfCentre);
			Vector3 n = selfCentre - point;
			n = n.magnitude > 1e-6f ? n / n.magnitude : Vector3.zero;

			ContactPoint cp = new ContactPoint();
			cp.point = point;
			cp.normal = n;
			cp.thisCollider = self;
			cp.otherCollider = other;
			Collision col = new Collision();
			col.collider = other;
			col.contacts = new ContactPoint[] { cp };
			col.relativeVelocity = va - vb;
			col.impulse = (vb - va) * m;
			return col;
		}

		/// <summary>Clears contacts, gravity, render settings and culling groups (for EngineLoop.Reset).</summary>
		internal static void ResetState()
		{
			s_Contacts.Clear();
			gravity = new Vector3(0f, -9.81f, 0f);
			CullingGroup.ResetAll();
			RenderSettings.ResetAll();
			Camera.current = null;
		}
	}
}
