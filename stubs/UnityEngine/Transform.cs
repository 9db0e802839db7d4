// Stand-in for the Unity engine: Transform (hierarchy, local/world pose) and RectTransform (anchors, size, rect).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

		internal Transform()
		{
		}

		// ---- local pose ----
		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		// ---- world pose ----
		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		/// <summary>Product of the scales up the chain (exact when no rotated parent scales unevenly).</summary>
		public Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } }
		public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } }
		public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

		// ---- space conversion ----
		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
			return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			return Vector3.Scale(InverseScale(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, vector);
			return (object)m_Parent == null ? v : m_Parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = (object)m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
			return Vector3.Scale(InverseScale(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * v);
		}

		static Vector3 InverseScale(Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Vector3 o = TransformPoint(Vector3.zero);
				Vector3 x = TransformVector(new Vector3(1f, 0f, 0f));
				Vector3 y = TransformVector(new Vector3(0f, 1f, 0f));
				Vector3 z = TransformVector(new Vector3(0f, 0f, 1f));
				Matrix4x4 m = Matrix4x4.identity;
				for (int r = 0; r < 3; r++)
					m.SetRow(r, new Vector4(x[r], y[r], z[r], o[r]));
				return m;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 o = InverseTransformPoint(Vector3.zero);
				Vector3 x = InverseTransformVector(new Vector3(1f, 0f, 0f));
				Vector3 y = InverseTransformVector(new Vector3(0f, 1f, 0f));
				Vector3 z = InverseTransformVector(new Vector3(0f, 0f, 1f));
				Matrix4x4 m = Matrix4x4.identity;
				for (int r = 0; r < 3; r++)
					m.SetRow(r, new Vector4(x[r], y[r], z[r], o[r]));
				return m;
			}
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero)
				rotation = Quaternion.LookRotation(d, worldUp);
		}

		// ---- hierarchy ----
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }

		/// <summary>Direct children in sibling order; reads the live list by index, as Unity does.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++)
				yield return m_Children[i];
		}

		/// <summary>A child by name, or a path "a/b" down the hierarchy; inactive children included.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				if ((object)next == null)
					return null;
				t = next;
			}
			return t;
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>With worldPositionStays the world pose is kept and the local one recomputed.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == (object)m_Parent)
				return;
			for (Transform t = parent; (object)t != null; t = t.m_Parent)
			{
				if ((object)t == this)
				{
					Debug.LogError("Cannot make a transform the child of itself or of its own children.");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			GameObject go = m_GameObject;
			bool wasActive = go.activeInHierarchy;

			if ((object)m_Parent != null)
				m_Parent.m_Children.Remove(this);
			else if (go.m_Scene != null)
				go.m_Scene.m_Roots.Remove(go);
			m_Parent = parent;
			if ((object)parent != null)
			{
				parent.m_Children.Add(this);
				SetScene(go, parent.m_GameObject.m_Scene);
			}
			else
			{
				SceneManager.MoveRoot(go, go.m_Scene ?? SceneManager.TargetScene);
			}

			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				m_LocalScale = (object)parent == null ? scale : Vector3.Scale(scale, InverseScale(parent.lossyScale));
			}

			bool isActive = go.activeInHierarchy;
			if (isActive && !wasActive)
				Lifecycle.Activate(go);
			else if (wasActive && !isActive)
				Lifecycle.Deactivate(go);
		}

		static void SetScene(GameObject go, SceneData scene)
		{
			go.m_Scene = scene;
			foreach (Transform c in go.m_Transform.m_Children)
				SetScene(c.m_GameObject, scene);
		}

		public void DetachChildren()
		{
			while (m_Children.Count > 0)
				m_Children[m_Children.Count - 1].SetParent(null, true);
		}

		public int GetSiblingIndex()
		{
			if ((object)m_Parent != null)
				return m_Parent.m_Children.IndexOf(this);
			return m_GameObject.m_Scene == null ? 0 : m_GameObject.m_Scene.m_Roots.IndexOf(m_GameObject);
		}

		public void SetSiblingIndex(int index)
		{
			if ((object)m_Parent != null)
			{
				List<Transform> list = m_Parent.m_Children;
				list.Remove(this);
				list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
			}
			else if (m_GameObject.m_Scene != null)
			{
				List<GameObject> list = m_GameObject.m_Scene.m_Roots;
				list.Remove(m_GameObject);
				list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), m_GameObject);
			}
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
	}

	/// <summary>
	/// A Transform with a rect: rect size = parent rect size * (anchorMax - anchorMin) + sizeDelta,
	/// centred on anchoredPosition (pivot in the middle). Without a RectTransform parent the size is sizeDelta.
	/// </summary>
	public class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		public RectTransform()
		{
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		/// <summary>
		/// In this stub the value is just the x and y of the local position. In Unity it is the
		/// pivot's offset from the anchor reference point, so the two agree only when that point
		/// lies at the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta;
				RectTransform p = m_Parent as RectTransform;
				if ((object)p != null)
				{
					Rect pr = p.rect;
					size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				}
				return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
			}
		}
	}
}
