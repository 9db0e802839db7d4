/*
 * Builds a local orientation frame whose up axis is the opposite of gravity, sampled at the
 * object's position or at a reference point given to SetReferencePoint. Each refresh samples
 * gravity through a Gravity helper and feeds the up direction into a smoothed direction. That
 * direction's tracking rate slows with distance from the world origin. The refresh then keeps a
 * forward axis perpendicular to that up and builds the Local2World rotation and its inverse.
 * Refreshes run in OnEnable, Start, every Update and on SetReferencePoint, so ClearReferencePoint
 * only takes effect at the next refresh.
 */
using UnityEngine;

namespace Discord
{
	public class GravityOrientation : MonoBehaviour
	{
		bool m_useingReferencePoint;
		Gravity m_gravity;
		bool m_valid;
		Vector3 m_referencePoint = VectorUtils.zero3;
		SmoothOmniDirection m_spaceYAxis = new SmoothOmniDirection();
		public Vector3 m_SpaceZAxis = VectorUtils.forward3;
		Quaternion m_SpaceRotation = Quaternion.identity;
		Quaternion m_SpaceInvRotation = Quaternion.identity;
		SmoothFloat m_TrackingRate = new SmoothFloat ();
		float m_TrackingRateRate = 5.0f;	// units/s
		Vector3 m_PrevPosition = VectorUtils.zero3;

		public Quaternion Local2World
		{
			get { return m_SpaceRotation; }
		}

		public Quaternion World2Local
		{
			get { return m_SpaceInvRotation; }
		}

		public Vector3 LocalUp
		{
			get { return m_spaceYAxis.Value; }
		}

		public Vector3 LocalFwd
		{
			get { return m_SpaceZAxis; }
		}

		public bool Valid
		{
			get { return m_valid; }
		}

		// Component methods

		private void Start ()
		{
			m_gravity = new Gravity (transform);
			m_spaceYAxis = new SmoothOmniDirection ();

			m_TrackingRate = new SmoothFloat ();
			// Set to (1000, 0, 0) so that a first position more than 100 units from it counts as a
			// teleport and snaps the up axis instead of easing toward it.
			m_PrevPosition = new Vector3 (1000.0f, 0.0f, 0.0f);

			InitOrientationSpace ();
		}

		public void OnEnable ()
		{
			InitOrientationSpace ();
		}

		private void Update ()
		{
			UpdateOrientationSpace ();
		}

		private void InitOrientationSpace ()
		{
			UpdateOrientationSpace ();
		}

		public void SetReferencePoint (Vector3 pos)
		{
			m_useingReferencePoint = true;
			m_referencePoint = pos;

			UpdateOrientationSpace ();
		}

		public void ClearReferencePoint ()
		{
			m_useingReferencePoint = false;
		}

		private Vector3 GetPosition ()
		{
			if (m_useingReferencePoint)
			{
				return m_referencePoint;
			}

			return transform.position;
		}

		private void UpdateOrientationSpace ()
		{
			if (m_gravity == null)
			{
				m_gravity = new Gravity (transform);
			}

			if (m_spaceYAxis == null)
			{
				m_spaceYAxis = new SmoothOmniDirection ();
			}

			if(m_TrackingRate == null)
			{
				m_TrackingRate = new SmoothFloat ();
			}
			m_TrackingRate.SetTrackingRate (m_TrackingRateRate);

			// Gravity compares the squared distance moved with this value, so it resamples after
			// about 0.003 units of movement, as well as on every new frame.
			m_gravity.Accuracy = 0.00001f;

			// make tracking rate follow distance from origin (inversely)

			Vector3 pos = GetPosition ();

			// The rate is 1 within 1200 units of the origin and falls to 0.1 at 3200 and beyond;
			// at 2200 units dist is 0.5 and the rate is 0.55.
			float dist = Mathf.Clamp01 ((pos.magnitude - 1200.0f) / 2000.0f);
			float inversedRate = Mathf.Lerp (1.0f, 0.1f, dist);

			m_TrackingRate.Value = inversedRate;
			m_TrackingRate.Update (Time.deltaTime);

			m_spaceYAxis.SetTrackingRate (m_TrackingRate.Value);

			// if we've moved a long way since last time then reset the space to the
			// new location, otherwise the gravity/orientation will appear to swing
			// violently

			const float awkwardDistance = 100.0f;
			bool teleport = (pos - m_PrevPosition).magnitude > awkwardDistance;

			m_PrevPosition = pos;

			// With no gravity at the object itself, the up axis keeps its previous target here.
			if (m_gravity.AnyForce)
			{
				// consider our own gravity, if we are being affected

				if (teleport)
				{
					m_spaceYAxis.SetNow (m_gravity.Up);
				}
				else
				{
					m_spaceYAxis.Value = m_gravity.Up;
				}
			}

			// With a reference point set, gravity there overrides the object's own; where it is
			// near zero the axes and rotations keep their previous values.
			if (m_useingReferencePoint)
			{
				// consider gravity around the reference pos

				Vector3 g = m_gravity.Get (m_referencePoint);

				if (g.sqrMagnitude > 0.0001f)
				{
					if (teleport)
					{
						m_spaceYAxis.SetNow (-g.normalized);
					}
					else
					{
						m_spaceYAxis.Value = -g.normalized;
					}

					m_spaceYAxis.Update (Time.deltaTime);

					// calculate z-axis

					m_SpaceZAxis = VectorUtils.ProjectOntoPlane (m_SpaceZAxis, m_spaceYAxis.Value).normalized;

					// create relevant matricies

					m_SpaceRotation = Quaternion.LookRotation (m_SpaceZAxis, m_spaceYAxis.Value);
					m_SpaceInvRotation = Quaternion.Inverse (m_SpaceRotation);
				}
			}
			else
			{
				m_spaceYAxis.Update (Time.deltaTime);

				// calculate z-axis

				m_SpaceZAxis = VectorUtils.ProjectOntoPlane (m_SpaceZAxis, m_spaceYAxis.Value).normalized;

				// create relevant matricies

				m_SpaceRotation = Quaternion.LookRotation (m_SpaceZAxis, m_spaceYAxis.Value);
				m_SpaceInvRotation = Quaternion.Inverse (m_SpaceRotation);
			}
		}
	}
}
