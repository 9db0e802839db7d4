// Stand-in for the Unity engine: renderers and mesh filters keep their materials, property blocks and settings; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
		[SerializeField] bool m_ReceiveShadows = true;
		readonly PropertyStore m_Block = new PropertyStore();
		[NonSerialized] Material m_Instance;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
		public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
		/// <summary>
		/// Always false in this stub; in Unity it is true for renderers that static batching has
		/// combined.
		/// </summary>
		public bool isPartOfStaticBatch { get { return false; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		/// <summary>This renderer's own copy of the first material, made on first read.</summary>
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null) return null;
				if (!ReferenceEquals(shared, m_Instance))
				{
					m_Instance = new Material(shared);
					m_Instance.name = shared.name + " (Instance)";
					sharedMaterial = m_Instance;
				}
				return m_Instance;
			}
			set { sharedMaterial = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) m_Block.Clear();
			else m_Block.CopyFrom(properties.m_Properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Properties.CopyFrom(m_Block);
		}

		/// <summary>World bounds of the mesh of this object's MeshFilter (a point at the position without one).</summary>
		public Bounds bounds
		{
			get
			{
				// Every renderer type reads a MeshFilter here, so a LineRenderer or TrailRenderer
				// gets a point at its position; Unity computes their bounds from the drawn line or
				// trail.
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = mesh.bounds;
				Vector3 c = b.center, e = b.extents;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z)));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		[SerializeField] float m_StartWidth = 1f;
		[SerializeField] float m_EndWidth = 1f;
		[SerializeField] Color m_StartColor = new Color(1f, 1f, 1f, 1f);
		[SerializeField] Color m_EndColor = new Color(1f, 1f, 1f, 1f);

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
		public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
		public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
	}

	public class TrailRenderer : Renderer
	{
		[SerializeField] float m_Time = 5f;

		public float time { get { return m_Time; } set { m_Time = value; } }
	}

	/// <summary>
	/// Empty in this stub; Unity's LODGroup holds LOD levels and switches renderers by screen size.
	/// </summary>
	public class LODGroup : Component
	{
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_SharedMesh;
		[NonSerialized] Mesh m_Instance;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

		/// <summary>This filter's own copy of the shared mesh, made on first read.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_SharedMesh == null) m_SharedMesh = new Mesh();
				if (!ReferenceEquals(m_SharedMesh, m_Instance))
				{
					m_Instance = m_SharedMesh.Clone();
					m_Instance.name = m_SharedMesh.name + " Instance";
					m_SharedMesh = m_Instance;
				}
				return m_Instance;
			}
			set { m_SharedMesh = value; m_Instance = value; }
		}
	}
}
