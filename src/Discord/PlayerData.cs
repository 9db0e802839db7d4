// A player's saved values (int, float, bool, string by name) and statuses, serialised through Serializer.
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	/// <summary>
	/// Five separate tables keyed by name, so one name can hold an int, a float, a bool, a string
	/// and a status at once without clashing.
	/// </summary>
	public class PlayerData : MonoBehaviour, ISerializable
	{
		/// <summary>
		/// Limbo statuses are provisional: UpgradeLimboStatuses keeps them, ClearTemporaryStatuses drops them.
		/// </summary>
		public enum StatusLifetime
		{
			Eternity,
			Limbo,
		}

		private Dictionary<string, int> m_Ints = new Dictionary<string, int>();
		private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		private Dictionary<string, string> m_Strings = new Dictionary<string, string>();
		/// <summary>
		/// Each status's StatusLifetime is stored as its int value, Eternity 0 and Limbo 1, and
		/// saved like the int table.
		/// </summary>
		private Dictionary<string, int> m_Statuses = new Dictionary<string, int>();

		public bool IsEmpty
		{
			get { return m_Ints.Count + m_Floats.Count + m_Bools.Count + m_Strings.Count + m_Statuses.Count == 0; }
		}

		/// <summary>
		/// Adds or replaces; a null name throws ArgumentNullException from the Dictionary.
		/// </summary>
		public void Set(string name, int value) { m_Ints[name] = value; }
		public void Set(string name, float value) { m_Floats[name] = value; }
		public void Set(string name, bool value) { m_Bools[name] = value; }
		public void Set(string name, string value) { m_Strings[name] = value; }

		/// <summary>
		/// Adds delta to the float value of that name (0 when missing).
		/// </summary>
		public void Add(string name, float delta) { m_Floats[name] = GetFloat(name) + delta; }

		/// <summary>
		/// A missing name reads as 0, 0f or false, so use the Contains methods to tell it from a
		/// stored zero; a missing string gives string.Empty, while a stored null gives null.
		/// </summary>
		public int GetInt(string name) { int v; m_Ints.TryGetValue(name, out v); return v; }
		public float GetFloat(string name) { float v; m_Floats.TryGetValue(name, out v); return v; }
		public bool GetBool(string name) { bool v; m_Bools.TryGetValue(name, out v); return v; }
		public string GetString(string name) { string v; return m_Strings.TryGetValue(name, out v) ? v : string.Empty; }

		public bool ContainsInt(string name) { return m_Ints.ContainsKey(name); }
		public bool ContainsFloat(string name) { return m_Floats.ContainsKey(name); }
		public bool ContainsBool(string name) { return m_Bools.ContainsKey(name); }
		public bool ContainsString(string name) { return m_Strings.ContainsKey(name); }

		public bool HasStatus(string name) { return m_Statuses.ContainsKey(name); }

		/// <summary>
		/// An Eternity status is never lowered back to Limbo.
		/// </summary>
		public void AddStatus(string name, StatusLifetime lifetime)
		{
			int current;
			// A new name takes the lifetime given and a Limbo one is overwritten, so Limbo then
			// Eternity upgrades it; an existing Eternity status keeps its value whatever lifetime
			// is passed.
			if (!m_Statuses.TryGetValue(name, out current) || current == (int)StatusLifetime.Limbo)
			{
				m_Statuses[name] = (int)lifetime;
			}
		}

		public void RemoveStatus(string name) { m_Statuses.Remove(name); }

		public void UpgradeLimboStatuses()
		{
			// Every status becomes Eternity, whatever it held; the keys are copied to a list first
			// so the table can be written while looping.
			foreach (string name in new List<string>(m_Statuses.Keys))
			{
				m_Statuses[name] = (int)StatusLifetime.Eternity;
			}
		}

		public void ClearTemporaryStatuses()
		{
			foreach (string name in new List<string>(m_Statuses.Keys))
			{
				if (m_Statuses[name] == (int)StatusLifetime.Limbo)
				{
					m_Statuses.Remove(name);
				}
			}
		}

		/// <summary>
		/// Copies every value and status of other; existing names are replaced only when overwrite is set.
		/// </summary>
		public void Append(PlayerData other, bool overwrite)
		{
			// With overwrite false, Ints {a:1} here and {a:2, b:3} in other give {a:1, b:3}; with
			// true, {a:2, b:3}. Statuses follow the same rule rather than AddStatus's, so with
			// overwrite a Limbo status from other replaces an Eternity one.
			Merge(m_Ints, other.m_Ints, overwrite);
			Merge(m_Floats, other.m_Floats, overwrite);
			Merge(m_Bools, other.m_Bools, overwrite);
			Merge(m_Strings, other.m_Strings, overwrite);
			Merge(m_Statuses, other.m_Statuses, overwrite);
		}

		public void Clear()
		{
			m_Ints.Clear();
			m_Floats.Clear();
			m_Bools.Clear();
			m_Strings.Clear();
			m_Statuses.Clear();
		}

		/// <summary>
		/// Each table is written as a count then name/value pairs; reading replaces the contents.
		/// </summary>
		public void OnSerialize(Serializer serializer)
		{
			// This order is the save format: reading takes the tables back in the same order, so
			// reordering, adding or removing one misreads existing save data.
			SerializeTable(serializer, m_Ints);
			SerializeTable(serializer, m_Floats);
			SerializeTable(serializer, m_Bools);
			SerializeTable(serializer, m_Strings);
			SerializeTable(serializer, m_Statuses);
		}

		private static void Merge<V>(Dictionary<string, V> target, Dictionary<string, V> source, bool overwrite)
		{
			foreach (KeyValuePair<string, V> pair in source)
			{
				if (overwrite || !target.ContainsKey(pair.Key))
				{
					target[pair.Key] = pair.Value;
				}
			}
		}

		private static void SerializeTable<V>(Serializer serializer, Dictionary<string, V> table)
		{
			int count = table.Count;
			serializer.Var(ref count);
			if (serializer.IsWriting)
			{
				foreach (KeyValuePair<string, V> pair in table)
				{
					string name = pair.Key;
					V value = pair.Value;
					serializer.Var(ref name);
					serializer.Var(ref value);
				}
			}
			else
			{
				// Clearing first makes loading replace the table rather than merge into it; a name
				// stored twice keeps the later value.
				table.Clear();
				for (int i = 0; i < count; ++i)
				{
					string name = null;
					V value = default(V);
					serializer.Var(ref name);
					serializer.Var(ref value);
					table[name] = value;
				}
			}
		}
	}
}
