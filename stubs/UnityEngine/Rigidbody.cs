// Stand-in for the Unity engine: Rigidbody (velocity, forces by ForceMode, gravity, drag; moved by Physics.Simulate).
using System;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		[SerializeField] float m_Mass = 1f;
		[SerializeField] float m_Drag;
		[SerializeField] float m_AngularDrag = 0.05f;
		[SerializeField] bool m_IsKinematic;
		[SerializeField] bool m_UseGravity = true;
		[SerializeField] RigidbodyConstraints m_Constraints;
		[SerializeField] Vector3 m_CenterOfMass;
		[NonSerialized] Vector3 m_Velocity;
		[NonSerialized] Vector3 m_AngularVelocity;
		[NonSerialized] bool m_Sleeping;

		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; m_Sleeping = false; } }
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; m_Sleeping = false; } }
		public float mass { get { return m_Mass; } set { m_Mass = Math.Max(value, 1e-7f); } }
		public float drag { get { return m_Drag; } set { m_Drag = value; } }
		public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public RigidbodyConstraints constraints { get { return m_Constraints; } set { m_Constraints = value; } }
		/// <summary>Local offset from the transform's origin (rotated, not scaled).</summary>
		public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }
		public Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * m_CenterOfMass; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// Sets the transform at once; in Unity, MovePosition on a kinematic body moves it during
		/// the next physics step, with interpolation.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
		public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
		public bool IsSleeping() { return m_Sleeping; }

		// Forces change the velocity at once; Force and Acceleration act over one fixed step.
		static Vector3 Change(Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (m_IsKinematic) return;
			// Unity instead sums the added forces and applies them during the next physics step,
			// so its velocity does not change until then.
			velocity = m_Velocity + Change(force, mode, m_Mass);
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// Inertia is taken as the mass about every axis.
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (m_IsKinematic) return;
			angularVelocity = m_AngularVelocity + Change(torque, mode, m_Mass);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			AddTorque(transform.rotation * torque, mode);
		}

		internal void Step(float dt)
		{
			// Only Sleep puts a body to sleep here; Unity also puts bodies to sleep on its own
			// when their energy falls below sleepThreshold.
			if (m_IsKinematic || m_Sleeping) return;
			Vector3 v = m_Velocity;
			if (m_UseGravity) v = v + Physics.gravity * dt;
			v = v * Math.Max(0f, 1f - m_Drag * dt);
			RigidbodyConstraints c = m_Constraints;
			v = new Vector3((c & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
				(c & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
				(c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);
			Vector3 w = m_AngularVelocity * Math.Max(0f, 1f - m_AngularDrag * dt);
			w = new Vector3((c & RigidbodyConstraints.FreezeRotationX) != 0 ? 0f : w.x,
				(c & RigidbodyConstraints.FreezeRotationY) != 0 ? 0f : w.y,
				(c & RigidbodyConstraints.FreezeRotationZ) != 0 ? 0f : w.z);
			m_Velocity = v;
			m_AngularVelocity = w;
			transform.position = transform.position + v * dt;
			float speed = w.magnitude;
			if (speed > 1e-9f)
			{
				float half = speed * dt * 0.5f;
				float s = (float)Math.Sin(half) / speed;
				Quaternion q = new Quaternion();
				q.x = w.x * s; q.y = w.y * s; q.z = w.z * s; q.w = (float)Math.Cos(half);
				transform.rotation = q * transform.rotation;
			}
		}
	}
}
