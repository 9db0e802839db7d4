using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Caches the summed gravity at the owner's last sampled position, so queries for nearby
	/// positions skip the scan over every source.
	/// </summary>
	[System.Serializable]
	public class Gravity
	{
		public Transform	m_Owner;

		// Starts far off, so the first query always samples the sources.
		private Vector3		m_PrevTest = new Vector3 (float.MaxValue, 0.0f, 0.0f);
		private Vector3		m_PrevResult = VectorUtils.zero3;
		private int			m_LastFrame = -1;
		/// <summary>
		/// Compared against squared distance: 0.1 means moves under about 0.32 units reuse the
		/// cached result.
		/// </summary>
		private float		m_Accuracy = 0.1f;

		public Gravity (Transform owner)
		{
			m_Owner = owner;
		}

		// Public interface

		public float Accuracy
		{
			set { m_Accuracy = value; }
		}

		public float Magnitude
		{
			get { return Get ().magnitude; }
		}

		public Vector3	Direction
		{
			get { return Get ().normalized; }
		}

		public Vector3 Up
		{
			get { return -(Get ().normalized); }
		}

		public Vector3 Value
		{
			get { return Get (); }
		}

		public bool AnyForce
		{
			get { return (Get ().sqrMagnitude > 0.0001f); }
		}

		public Vector3 Get ()
		{
			int frame = Time.frameCount;

			Vector3 newPos = m_Owner.position;

			// The cache is kept only within one frame and while the sampled position stays within
			// the accuracy radius; a new frame or moving further resamples all sources.
			if (frame != m_LastFrame || (newPos - m_PrevTest).sqrMagnitude > m_Accuracy)
			{
				m_LastFrame = frame;
				m_PrevTest = newPos;
				m_PrevResult = GravitySource.Get (newPos);
			}

			return m_PrevResult;
		}

		/// <summary>
		/// Shares one cache with Get(), so alternating two far-apart test positions resamples every
		/// call.
		/// </summary>
		public Vector3 Get (Vector3 test)
		{
			int frame = Time.frameCount;

			if (frame != m_LastFrame || (test - m_PrevTest).sqrMagnitude > m_Accuracy)
			{
				m_LastFrame = frame;
				m_PrevTest = test;
				m_PrevResult = GravitySource.Get (test);
			}

			return m_PrevResult;
		}
	}
}
