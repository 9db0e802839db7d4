// Stand-in for the Unity engine: the copy behind Object.Instantiate (hierarchy, components, serialised fields).
#pragma warning disable SYSLIB0050 // IsNotSerialized and TypeAttributes.Serializable read the [NonSerialized]/[Serializable] marks
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Copies a hierarchy with its components. Serialised fields are copied: public or
	/// [SerializeField], non-static, not readonly, not [NonSerialized]; engine stand-in types copy all
	/// their non-[NonSerialized] fields. Lists, arrays and [Serializable] classes are copied deep;
	/// references to objects inside the copied hierarchy point to the copy, others stay. Fields of
	/// other types (dictionaries, delegates, interfaces) keep the copy's own initial value.
	/// The copy's root is active (a prefab is a GameObject kept inactive); its children keep their
	/// activeSelf. Awake/OnEnable run inside Instantiate when the copy is active in hierarchy.
	/// </summary>
	internal static class Cloner
	{
		const BindingFlags c_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component)
				source = ((Component)original).gameObject;
			if ((object)source == null)
			{
				Object copy = (Object)Create(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + " (Clone)";
				return copy;
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Build(source, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				ISerializationCallbackReceiver before = p.Key as ISerializationCallbackReceiver;
				if (before != null)
					before.OnBeforeSerialize();
				CopyFields(p.Key, p.Value, map, 0);
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				ISerializationCallbackReceiver after = p.Value as ISerializationCallbackReceiver;
				if (after != null)
					after.OnAfterDeserialize();
			}
			root.name = source.name + " (Clone)";

			Transform t = root.m_Transform;
			Transform st = source.m_Transform;
			if ((object)parent != null)
				t.SetParent(parent, false);
			if (setPose)
			{
				t.position = position;
				t.rotation = rotation;
			}
			else if ((object)parent == null || worldSpace)
			{
				t.position = st.position;
				t.rotation = st.rotation;
			}
			// The root is always activated here, while Unity's copy keeps the original's
			// activeSelf, so an inactive original that is not a prefab gives an inactive copy
			// there.
			root.SetActive(true);
			return map[original];
		}

		/// <summary>Objects and components without their field values; the root is built inactive.</summary>
		static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = false;
			map[source] = go;
			CopyInto(source, go, map, pairs);
			return go;
		}

		static void CopyInto(GameObject source, GameObject go, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			foreach (Component c in source.m_Components.ToArray())
			{
				Component copy;
				if (c is Transform)
				{
					copy = go.m_Transform.GetType() == c.GetType() ? go.m_Transform : go.AddComponent(c.GetType());
					Transform t = (Transform)copy;
					Transform s = (Transform)c;
					t.m_LocalPosition = s.m_LocalPosition;
					t.m_LocalRotation = s.m_LocalRotation;
					t.m_LocalScale = s.m_LocalScale;
				}
				else
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.m_GameObject = go;
					go.m_Components.Add(copy);
					Behaviour b = copy as Behaviour;
					if ((object)b != null)
						b.m_Enabled = ((Behaviour)c).m_Enabled;
					Lifecycle.Added(copy);
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform sc in source.m_Transform.m_Children.ToArray())
			{
				GameObject child = new GameObject(sc.name);
				child.m_Scene.m_Roots.Remove(child);
				child.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(child.m_Transform);
				child.m_Scene = go.m_Scene;
				child.m_ActiveSelf = sc.m_GameObject.m_ActiveSelf;
				map[sc.m_GameObject] = child;
				CopyInto(sc.m_GameObject, child, map, pairs);
			}
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object) || t == typeof(ValueType);
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(c_Fields))
				{
					if (f.IsNotSerialized)
						continue;
					if (!engine && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly))
						continue;
					object copy;
					if (TryCopy(f.GetValue(source), map, depth, out copy))
						f.SetValue(target, copy);
				}
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly;
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null)
				return true;
			Object o = value as Object;
			if ((object)o != null)
			{
				Object mapped;
				if (map.TryGetValue(o, out mapped))
					copy = mapped;
				return true;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			if (t.IsValueType)
			{
				if (IsSerializableClass(t) && t.Assembly != typeof(Object).Assembly && depth < 10)
				{
					object boxed = RuntimeHelpers.GetUninitializedObject(t);
					CopyFields(value, boxed, map, depth + 1);
					copy = boxed;
				}
				return true;
			}
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array a = (Array)value;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object item;
					TryCopy(a.GetValue(i), map, depth, out item);
					n.SetValue(item, i);
				}
				copy = n;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList n = (IList)Activator.CreateInstance(t, list.Count);
				foreach (object e in list)
				{
					object item;
					TryCopy(e, map, depth, out item);
					n.Add(item);
				}
				copy = n;
				return true;
			}
			if (IsSerializableClass(t) && depth < 10)
			{
				object n = Create(t);
				ISerializationCallbackReceiver before = value as ISerializationCallbackReceiver;
				if (before != null)
					before.OnBeforeSerialize();
				CopyFields(value, n, map, depth + 1);
				ISerializationCallbackReceiver after = n as ISerializationCallbackReceiver;
				if (after != null)
					after.OnAfterDeserialize();
				copy = n;
				return true;
			}
			copy = null;
			return false;
		}

		internal static object Create(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
