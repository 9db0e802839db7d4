// Stand-in for the Unity engine: UnityEngine.Object (null rule, Instantiate, Destroy, Find*), ScriptableObject, HideFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		DontSave = 2,
		HideAndDontSave = 3
	}

	public class Object
	{
		static int s_NextID;

		readonly int m_InstanceID = ++s_NextID;
		internal bool m_Destroyed;
		string m_Name = "";

		public Object()
		{
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool IsAlive(Object o) { return (object)o != null && !o.m_Destroyed; }

		// Unity's null rule: a destroyed object equals null and is false.
		public static implicit operator bool(Object o) { return IsAlive(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !IsAlive(a);
			bool bNull = !IsAlive(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other == null)
				return m_Destroyed;
			Object o = other as Object;
			return (object)o != null && this == o;
		}

		public override int GetHashCode() { return m_InstanceID; }

		// ---- Instantiate: the copy is made by Cloner (Instantiate.cs) ----
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		// ---- Destroy ----
		/// <summary>Takes effect at the end of the frame (OnDisable, OnDestroy run then).</summary>
		public static void Destroy(Object obj)
		{
			if (IsAlive(obj))
				Lifecycle.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsAlive(obj))
				Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if (!IsAlive(go))
				return;
			if ((object)go.m_Transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			SceneManagement.SceneManager.MoveRoot(go, SceneManagement.SceneManager.s_DontDestroy);
		}

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in Lifecycle.LiveObjects(typeof(T)))
				return (T)o;
			return null;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Lifecycle.LiveObjects(type))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in Lifecycle.LiveObjects(typeof(T)))
				result.Add((T)o);
			return result.ToArray();
		}

		/// <summary>The array's element type is <paramref name="type"/>, so `as X[]` works.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>(Lifecycle.LiveObjects(type));
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result[i] = found[i];
			return result;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
			return so;
		}
	}
}
