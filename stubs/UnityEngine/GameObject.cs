// Stand-in for the Unity engine: GameObject (components, active state, tags, Find), LayerMask, SendMessageOptions.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		string m_Name;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_Name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Lifecycle.Register(this);
			SceneManager.MoveRoot(this, SceneManager.TargetScene);
			Lifecycle.Added(m_Transform);
		}

		internal override string GetName() { return m_Name; }
		internal override void SetName(string value) { m_Name = value; }

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here; Unity rejects a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string can be stored as the tag here; Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string tag) { return this.tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed || m_Scene == SceneManager.s_Assets)
					return false;
				Transform p = m_Transform.m_Parent;
				return (object)p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || value == m_ActiveSelf)
				return;
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			bool isActive = activeInHierarchy;
			if (isActive && !wasActive)
				Lifecycle.Activate(this);
			else if (wasActive && !isActive)
				Lifecycle.Deactivate(this);
		}

		// ---- components ----
		public T AddComponent<T>() { return (T)(object)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) { return Lifecycle.AddComponent(this, type); }

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		/// <summary>Looks a component up by its type's name (or full name).</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (c.GetType().Name == type || c.GetType().FullName == type)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (c is T)
					results.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectChildren(this, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectChildren(this, includeInactive, list, false);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectChildren(this, includeInactive, results, false);
		}

		static bool CollectChildren<T>(GameObject go, bool includeInactive, List<T> results, bool firstOnly)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return false;
			foreach (Component c in go.m_Components)
			{
				if (c is T)
				{
					results.Add((T)(object)c);
					if (firstOnly)
						return true;
				}
			}
			foreach (Transform child in go.m_Transform.m_Children)
				if (CollectChildren(child.m_GameObject, includeInactive, results, firstOnly) && firstOnly)
					return true;
			return false;
		}

		public T GetComponentInParent<T>()
		{
			List<T> list = new List<T>();
			CollectParents(false, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectParents(includeInactive, list, false);
			return list.ToArray();
		}

		public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectParents(includeInactive, results, false);
		}

		void CollectParents<T>(bool includeInactive, List<T> results, bool firstOnly)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy)
					continue;
				foreach (Component c in t.m_GameObject.m_Components)
				{
					if (c is T)
					{
						results.Add((T)(object)c);
						if (firstOnly)
							return;
					}
				}
			}
		}

		// ---- messages ----
		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Messages.SendUpwards(this, methodName, null, false, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.SendUpwards(this, methodName, value, true, options); }

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Broadcast(this, methodName, null, false, options); }
		public void BroadcastMessage(string methodName, object parameter) { Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Broadcast(this, methodName, parameter, true, options); }

		// ---- finding (active objects only) ----
		/// <summary>By name, or by a path "a/b/c" from a root ("/a/b" too).</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in SceneManager.AllRoots())
				{
					if (root.name != rootName || !root.activeInHierarchy)
						continue;
					if (slash < 0)
						return root;
					Transform t = root.m_Transform.Find(path.Substring(slash + 1));
					if ((object)t != null && t.m_GameObject.activeInHierarchy)
						return t.m_GameObject;
				}
				return null;
			}
			foreach (GameObject go in SceneManager.AllObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws for an
		/// undefined tag.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in SceneManager.AllObjects())
				if (go.tag == tag && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
	}

	public struct LayerMask
	{
		// Unity's built-in layers, then the project's layers from 8 (names as src uses them).
		static readonly string[] s_Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Terrain", "Sand", "Bubble", "Objects", "Opponents", "Plant", "Trigger", "Player",
			"PlayerOnly", "Sound", "AudioCollision", "CameraCollision"
		};

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

		/// <summary>-1 for a name that is not a layer.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			return Array.IndexOf(s_Names, layerName);
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";
		}
	}
}
