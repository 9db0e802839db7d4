// Stand-in for the SimpleJSON reader (JSONNode, JSONArray) as MidiInfo uses it; parsing is done by System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	// A missing key or index gives an empty node: Value "", AsInt 0, AsArray empty.
	public class JSONNode
	{
		protected readonly JsonElement m_Element;

		protected JSONNode() { }
		protected JSONNode(JsonElement element) { m_Element = element; }

		public static JSONNode Parse(string aJSON)
		{
			using (JsonDocument doc = JsonDocument.Parse(aJSON))
				return Wrap(doc.RootElement.Clone());
		}

		static JSONNode Wrap(JsonElement element)
		{
			return element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);
		}

		/// <summary>
		/// Lookups only read here; SimpleJSON's own nodes also take values through their indexers.
		/// </summary>
		public JSONNode this[string aKey]
		{
			get
			{
				if (m_Element.ValueKind == JsonValueKind.Object && m_Element.TryGetProperty(aKey, out JsonElement child))
					return Wrap(child);
				return new JSONNode();
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				if (m_Element.ValueKind == JsonValueKind.Array && aIndex >= 0 && aIndex < m_Element.GetArrayLength())
					return Wrap(m_Element[aIndex]);
				return new JSONNode();
			}
		}

		public string Value
		{
			get
			{
				switch (m_Element.ValueKind)
				{
					case JsonValueKind.String: return m_Element.GetString();
					case JsonValueKind.Number:
					case JsonValueKind.True:
					case JsonValueKind.False: return m_Element.GetRawText();
					default: return "";
				}
			}
		}

		public float AsFloat
		{
			get
			{
				float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v);
				return v;
			}
		}

		public int AsInt
		{
			get
			{
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
					return v;
				return (int)AsFloat;
			}
		}

		/// <summary>
		/// A node that is not an array gives an empty JSONArray, where SimpleJSON's own AsArray
		/// gives null.
		/// </summary>
		public JSONArray AsArray { get { return this as JSONArray ?? new JSONArray(); } }
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		internal JSONArray() { }
		internal JSONArray(JsonElement element) : base(element) { }

		public int Count { get { return m_Element.ValueKind == JsonValueKind.Array ? m_Element.GetArrayLength() : 0; } }

		public IEnumerator<JSONNode> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
