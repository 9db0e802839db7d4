// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader property ids; values kept by name/id, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

		/// <summary>A stable id per property name.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
			{
				id = s_Ids.Count + 1;
				s_Ids.Add(name, id);
			}
			return id;
		}

		/// <summary>
		/// This is always true here; Unity reports whether the shader can run on the current
		/// graphics device.
		/// </summary>
		public bool isSupported { get { return true; } }
	}

	/// <summary>Shader property values; colours are kept as vectors, as the engine does.</summary>
	internal class PropertyStore
	{
		internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
		internal readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
		internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

		internal bool Has(int id) { return Floats.ContainsKey(id) || Vectors.ContainsKey(id) || Textures.ContainsKey(id); }
		internal bool IsEmpty { get { return Floats.Count == 0 && Vectors.Count == 0 && Textures.Count == 0; } }

		internal void Clear()
		{
			Floats.Clear();
			Vectors.Clear();
			Textures.Clear();
		}

		internal void CopyFrom(PropertyStore other)
		{
			Clear();
			foreach (KeyValuePair<int, float> p in other.Floats) Floats[p.Key] = p.Value;
			foreach (KeyValuePair<int, Vector4> p in other.Vectors) Vectors[p.Key] = p.Value;
			foreach (KeyValuePair<int, Texture> p in other.Textures) Textures[p.Key] = p.Value;
		}

		internal float GetFloat(int id) { float v; Floats.TryGetValue(id, out v); return v; }
		internal Vector4 GetVector(int id) { Vector4 v; return Vectors.TryGetValue(id, out v) ? v : new Vector4(0f, 0f, 0f, 0f); }
		internal Texture GetTexture(int id) { Texture v; Textures.TryGetValue(id, out v); return v; }
		internal static Vector4 ToVector(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		internal static Color ToColor(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }
	}

	public class Material : Object
	{
		internal readonly PropertyStore m_Properties = new PropertyStore();
		[SerializeField] Shader m_Shader;
		/// <summary>
		/// The offset here is a field of its own that is not tied to any property set by name; in
		/// Unity it is the offset of the main texture property.
		/// </summary>
		[SerializeField] Vector2 m_MainTextureOffset;

		// For loaders that create assets by type.
		internal Material() { }

		public Material(Shader shader)
		{
			m_Shader = shader;
			if (shader != null) name = shader.name;
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			m_MainTextureOffset = source.m_MainTextureOffset;
			m_Properties.CopyFrom(source.m_Properties);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Vector2 mainTextureOffset { get { return m_MainTextureOffset; } set { m_MainTextureOffset = value; } }

		/// <summary>
		/// This is true only for a property that has been set on this material; Unity's HasProperty
		/// asks whether the shader declares the property.
		/// </summary>
		public bool HasProperty(string name) { return m_Properties.Has(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return m_Properties.Has(nameID); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_Properties.Floats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return m_Properties.GetFloat(nameID); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_Properties.Vectors[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return m_Properties.GetVector(nameID); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_Properties.Vectors[nameID] = PropertyStore.ToVector(value); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return PropertyStore.ToColor(m_Properties.GetVector(nameID)); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_Properties.Textures[nameID] = value; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return m_Properties.GetTexture(nameID); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly PropertyStore m_Properties = new PropertyStore();

		public bool isEmpty { get { return m_Properties.IsEmpty; } }
		public void Clear() { m_Properties.Clear(); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_Properties.Floats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return m_Properties.GetFloat(nameID); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_Properties.Vectors[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return m_Properties.GetVector(nameID); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_Properties.Vectors[nameID] = PropertyStore.ToVector(value); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_Properties.Textures[nameID] = value; }
	}
}
