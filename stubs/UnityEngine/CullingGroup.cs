// Stand-in for the Unity engine: CullingGroup, whose sphere visibility (target camera frustum) and distance bands the loop updates.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CullingGroupEvent
	{
		public int index { get; internal set; }
		public bool isVisible { get; internal set; }
		public bool wasVisible { get; internal set; }
		public bool hasBecomeVisible { get { return isVisible && !wasVisible; } }
		public bool hasBecomeInvisible { get { return !isVisible && wasVisible; } }
		public int currentDistance { get; internal set; }
		public int previousDistance { get; internal set; }
	}

	public class CullingGroup : IDisposable
	{
		public delegate void StateChanged(CullingGroupEvent sphere);

		static readonly List<CullingGroup> s_Groups = new List<CullingGroup>();

		BoundingSphere[] m_Spheres = new BoundingSphere[0];
		int m_Count;
		float[] m_Distances = new float[0];
		Transform m_ReferenceTransform;
		Vector3 m_ReferencePoint;
		bool[] m_Visible = new bool[0];
		int[] m_Band = new int[0];

		public StateChanged onStateChanged { get; set; }
		public Camera targetCamera { get; set; }

		public CullingGroup()
		{
			s_Groups.Add(this);
		}

		public void Dispose()
		{
			s_Groups.Remove(this);
		}

		/// <summary>The array is kept, not copied: later changes to it are seen.</summary>
		public void SetBoundingSpheres(BoundingSphere[] array)
		{
			m_Spheres = array;
			Grow(array.Length);
		}

		public void SetBoundingSphereCount(int count)
		{
			Grow(count);
			for (int i = m_Count; i < count; i++)
			{
				m_Visible[i] = false;
				m_Band[i] = 0;
			}
			m_Count = count;
		}

		/// <summary>Distance band limits, ascending; band i holds distances below limit i, the last band the rest.</summary>
		public void SetBoundingDistances(float[] distances)
		{
			m_Distances = (float[])distances.Clone();
		}

		public void SetDistanceReferencePoint(Transform transform)
		{
			m_ReferenceTransform = transform;
		}

		public void SetDistanceReferencePoint(Vector3 point)
		{
			m_ReferenceTransform = null;
			m_ReferencePoint = point;
		}

		public bool IsVisible(int index) { return m_Visible[index]; }
		public int GetDistance(int index) { return m_Band[index]; }

		/// <summary>Moves the last sphere (and its state) into index and shrinks the count.</summary>
		public void EraseSwapBack(int index)
		{
			int last = m_Count - 1;
			m_Spheres[index] = m_Spheres[last];
			m_Visible[index] = m_Visible[last];
			m_Band[index] = m_Band[last];
			m_Count = last;
		}

		void Grow(int size)
		{
			if (m_Visible.Length >= size) return;
			Array.Resize(ref m_Visible, size);
			Array.Resize(ref m_Band, size);
		}

		void Update()
		{
			Vector3 reference = m_ReferenceTransform != null ? m_ReferenceTransform.position : m_ReferencePoint;
			Camera cam = targetCamera;
			for (int i = 0; i < m_Count && i < m_Spheres.Length; i++)
			{
				BoundingSphere s = m_Spheres[i];
				// Visibility here is only targetCamera's frustum test, and with no camera every
				// sphere counts as invisible. Unity's culling can also apply occlusion culling.
				bool visible = cam != null && cam.SphereInFrustum(s.position, s.radius);
				float d = Math.Max(0f, (s.position - reference).magnitude - s.radius);
				int band = 0;
				while (band < m_Distances.Length && d >= m_Distances[band]) band++;
				if (visible == m_Visible[i] && band == m_Band[i]) continue;
				CullingGroupEvent e = new CullingGroupEvent();
				e.index = i;
				e.isVisible = visible;
				e.wasVisible = m_Visible[i];
				e.currentDistance = band;
				e.previousDistance = m_Band[i];
				m_Visible[i] = visible;
				m_Band[i] = band;
				if (onStateChanged != null) onStateChanged(e);
			}
		}

		internal static void UpdateAll()
		{
			foreach (CullingGroup g in s_Groups.ToArray())
			{
				if (s_Groups.Contains(g)) g.Update();
			}
		}

		internal static void ResetAll()
		{
			s_Groups.Clear();
		}
	}
}
