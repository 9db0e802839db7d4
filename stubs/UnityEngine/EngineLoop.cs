// Stand-in for the Unity engine: the frame loop (EngineLoop), Time, and the lifecycle/message machinery behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Plays Unity's part: each Step is one frame of 1/60 s. Order: pending scene loads; time;
	/// Start of new behaviours; each due fixed step (FixedUpdate, physics, contact messages,
	/// WaitForFixedUpdate); Update; coroutines; Invoke timers; LateUpdate; culling groups;
	/// per enabled camera OnPreCull and OnWillRenderObject; WaitForEndOfFrame; end-of-frame destroys.
	/// </summary>
	public static class EngineLoop
	{
		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();

		public static bool QuitRequested { get; internal set; }

		/// <summary>build creates the scene's root objects; they go to the scene being loaded.</summary>
		public static void RegisterScene(string name, Action build) { s_Builders[name] = build; }

		internal static bool TryGetBuilder(string name, out Action build) { return s_Builders.TryGetValue(name, out build); }

		public static void Step()
		{
			Input.BeginFrame();
			SceneManager.ProcessPending();

			Time.frameCount++;
			Time.s_DeltaTime = Time.c_FrameStep * Time.timeScale;
			Time.s_Time += Time.s_DeltaTime;
			Time.s_Unscaled += Time.c_FrameStep;

			Lifecycle.RunStarts();

			while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixed = true;
				try
				{
					Lifecycle.CallAll("FixedUpdate");
					Physics.Simulate(Time.fixedDeltaTime);
					Physics.SendContactMessages();
					Coroutines.Resume(Coroutines.Wait.FixedUpdate);
				}
				finally
				{
					Time.s_InFixed = false;
				}
			}

			Lifecycle.CallAll("Update");
			Coroutines.Resume(Coroutines.Wait.Frame);
			Coroutines.RunInvokes();
			Lifecycle.CallAll("LateUpdate");
			CullingGroup.UpdateAll();
			Render();
			Coroutines.Resume(Coroutines.Wait.EndOfFrame);
			Lifecycle.FlushDestroys();
		}

		static void Render()
		{
			// Cameras are visited in FindObjectsOfType order, not sorted by depth as Unity renders
			// them. Only OnPreCull and OnWillRenderObject are sent; none of Unity's OnPreRender,
			// OnPostRender, OnRenderObject or OnBecameVisible/OnBecameInvisible messages are sent.
			Camera[] cameras = Object.FindObjectsOfType<Camera>();
			Renderer[] renderers = null;
			foreach (Camera cam in cameras)
			{
				if (!cam || !cam.enabled)
					continue;
				Camera.current = cam;
				Messages.Send(cam.gameObject, "OnPreCull", null, false, SendMessageOptions.DontRequireReceiver);
				if (renderers == null)
					renderers = Object.FindObjectsOfType<Renderer>();
				// Every enabled renderer gets OnWillRenderObject once per enabled camera, whether
				// or not it is in view; Unity sends it only to renderers that camera sees.
				foreach (Renderer r in renderers)
					if (r && r.enabled)
						Messages.Send(r.gameObject, "OnWillRenderObject", null, false, SendMessageOptions.DontRequireReceiver);
			}
			Camera.current = null;
		}

		/// <summary>Steps until Application.Quit or maxFrames, calling beforeFrame (if any) before each; returns the frames run.</summary>
		public static int RunUntilQuit(int maxFrames, Action beforeFrame = null)
		{
			int frames = 0;
			while (!QuitRequested && frames < maxFrames)
			{
				beforeFrame?.Invoke();
				Step();
				frames++;
			}
			return frames;
		}

		/// <summary>Destroys everything (OnDisable/OnDestroy run) and clears scenes, time, input and the stand-in's statics.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Lifecycle.s_Objects.ToArray())
				if (Object.IsAlive(go) && (object)go.m_Transform.m_Parent == null)
					Lifecycle.DestroyNow(go);
			Lifecycle.Clear();
			Coroutines.Clear();
			SceneManager.Clear();
			s_Builders.Clear();
			QuitRequested = false;
			Time.Clear();
			Input.Clear();
			Physics.ResetState();
			Resources.Clear();
			Random.Reset();
			Camera.current = null;
		}
	}

	public static class Time
	{
		internal const float c_FrameStep = 1f / 60f;
		internal static double s_Time;
		internal static double s_FixedTime;
		internal static double s_Unscaled;
		internal static float s_DeltaTime;
		internal static bool s_InFixed;

		/// <summary>1/60 s times timeScale; fixedDeltaTime inside the fixed step.</summary>
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
		public static float fixedTime { get { return (float)s_FixedTime; } }
		public static float unscaledDeltaTime { get { return c_FrameStep; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		/// <summary>Deterministic: the unscaled frame time, not the wall clock.</summary>
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		internal static void Clear()
		{
			s_Time = s_FixedTime = s_Unscaled = 0;
			s_DeltaTime = 0f;
			s_InFixed = false;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			maximumDeltaTime = 1f / 3f;
		}
	}

	/// <summary>Calls message methods by name: the most derived class that declares the name wins (any access, 0 or 1 parameter).</summary>
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			MethodInfo[] found;
			if (s_Cache.TryGetValue((type, name), out found))
				return found;
			found = Array.Empty<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				List<MethodInfo> list = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						list.Add(m);
				if (list.Count > 0)
				{
					found = list.ToArray();
					break;
				}
			}
			s_Cache[(type, name)] = found;
			return found;
		}

		internal static bool Has(Object target, string name) { return Find(target.GetType(), name).Length > 0; }

		internal static bool Call(Object target, string name) { return Invoke(target, name, null, false); }

		/// <summary>Calls the method if the target has one; a returned IEnumerator runs as a coroutine. Exceptions are logged.</summary>
		internal static bool Invoke(Object target, string name, object arg, bool hasArg)
		{
			MethodInfo[] methods = Find(target.GetType(), name);
			if (methods.Length == 0)
				return false;
			MethodInfo pick = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
				{
					pick = m;
					break;
				}
				if (ps.Length == 0 && pick == null)
					pick = m;
			}
			if (pick == null)
			{
				Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": the parameter does not match.");
				return false;
			}
			try
			{
				object result = pick.Invoke(target, pick.GetParameters().Length == 1 ? new object[] { arg } : null);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				if (routine != null && (object)mb != null && mb.m_GameObject.activeInHierarchy)
					Coroutines.Start(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			return true;
		}

		static bool SendTo(GameObject go, string name, object arg, bool hasArg)
		{
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				// Disabled behaviours are skipped here, while Unity's SendMessage,
				// SendMessageUpwards and BroadcastMessage still call methods on disabled
				// MonoBehaviours of active objects.
				if ((object)mb != null && mb.m_Enabled && !mb.m_Destroyed)
					any |= Invoke(mb, name, arg, hasArg);
			}
			return any;
		}

		static void Report(bool any, string name, SendMessageOptions options)
		{
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			Report(SendTo(go, name, arg, hasArg), name, options);
		}

		internal static void SendUpwards(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = go.m_Transform; (object)t != null; t = t.m_Parent)
				any |= SendTo(t.m_GameObject, name, arg, hasArg);
			Report(any, name, options);
		}

		internal static void Broadcast(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			List<GameObject> all = new List<GameObject>();
			Lifecycle.CollectSubtree(go, all, true);
			bool any = false;
			foreach (GameObject g in all)
				if (g == go || g.activeInHierarchy)
					any |= SendTo(g, name, arg, hasArg);
			Report(any, name, options);
		}
	}

	/// <summary>Registry of live objects and the Awake/OnEnable/Start/OnDisable/OnDestroy rules.</summary>
	internal static class Lifecycle
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Component> s_Components = new List<Component>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<GameObject> s_Deferred = new List<GameObject>();
		static int s_Suspend;

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static void Clear()
		{
			s_Objects.Clear();
			s_Components.Clear();
			s_Behaviours.Clear();
			s_PendingDestroy.Clear();
			s_Deferred.Clear();
			s_Suspend = 0;
		}

		/// <summary>While suspended (a scene being built), Awake/OnEnable wait until Resume.</summary>
		internal static void Suspend() { s_Suspend++; }

		internal static void Resume()
		{
			if (--s_Suspend > 0)
				return;
			GameObject[] deferred = s_Deferred.ToArray();
			s_Deferred.Clear();
			foreach (GameObject go in deferred)
				if (Object.IsAlive(go) && go.activeInHierarchy)
					Activate(go);
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go.m_Destroyed)
				return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.m_Type0) == null)
					AddComponent(go, rc.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
				return type.IsInstanceOfType(go.m_Transform) ? go.m_Transform : ReplaceTransform(go, type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			Added(c);
			return c;
		}

		/// <summary>A RectTransform added to a plain object takes the Transform's place, keeping pose, parent and children.</summary>
		static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.m_GameObject = go;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			if ((object)old.m_Parent != null)
				old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform c in t.m_Children)
				c.m_Parent = t;
			go.m_Components[go.m_Components.IndexOf(old)] = t;
			go.m_Transform = t;
			s_Components[s_Components.IndexOf(old)] = t;
			old.m_Destroyed = true;
			return t;
		}

		internal static void Added(Component c)
		{
			s_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null)
				return;
			s_Behaviours.Add(mb);
			if (!c.m_GameObject.activeInHierarchy)
				return;
			if (s_Suspend > 0)
				s_Deferred.Add(c.m_GameObject);
			else
				Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_Live && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_Live = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (!mb.m_Live)
				return;
			mb.m_Live = false;
			Messages.Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if ((object)mb == null || mb.m_Destroyed || (object)mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
				return;
			if (!b.m_Enabled)
				Sleep(mb);
			else if (s_Suspend > 0)
				s_Deferred.Add(mb.m_GameObject);
			else
				Wake(mb);
		}

		/// <summary>Pre-order: the object, then its children in sibling order (all, or only the activeSelf ones).</summary>
		internal static void CollectSubtree(GameObject go, List<GameObject> list, bool includeInactive)
		{
			list.Add(go);
			foreach (Transform c in go.m_Transform.m_Children)
				if (includeInactive || c.m_GameObject.m_ActiveSelf)
					CollectSubtree(c.m_GameObject, list, includeInactive);
		}

		static List<MonoBehaviour> BehavioursIn(GameObject go, bool includeInactive)
		{
			List<GameObject> objects = new List<GameObject>();
			CollectSubtree(go, objects, includeInactive);
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in objects)
				foreach (Component c in g.m_Components)
					if (c is MonoBehaviour)
						list.Add((MonoBehaviour)c);
			return list;
		}

		/// <summary>The object just became active in hierarchy: Awake (once) and OnEnable, object by object.</summary>
		internal static void Activate(GameObject go)
		{
			if (s_Suspend > 0)
			{
				s_Deferred.Add(go);
				return;
			}
			foreach (MonoBehaviour mb in BehavioursIn(go, false))
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					Wake(mb);
		}

		/// <summary>The object just became inactive in hierarchy: coroutines end, OnDisable.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (MonoBehaviour mb in BehavioursIn(go, false))
			{
				Coroutines.StopAll(mb);
				Sleep(mb);
			}
		}

		internal static void RunStarts()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (!mb.m_Started && mb.m_Live && !mb.m_Destroyed)
					{
						mb.m_Started = true;
						any = true;
						Messages.Call(mb, "Start");
					}
				}
				if (!any)
					break;
			}
		}

		/// <summary>Update, LateUpdate, FixedUpdate: to every started, enabled behaviour on an active object.</summary>
		internal static void CallAll(string name)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Live && mb.m_Started && !mb.m_Destroyed && Messages.Has(mb, name))
					Messages.Call(mb, name);
		}

		/// <summary>Components, GameObjects (if asked for) on objects active in hierarchy, in creation order.</summary>
		internal static IEnumerable<Object> LiveObjects(Type type)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				for (int i = 0; i < s_Objects.Count; i++)
					if (!s_Objects[i].m_Destroyed && s_Objects[i].activeInHierarchy)
						yield return s_Objects[i];
			}
			for (int i = 0; i < s_Components.Count; i++)
			{
				Component c = s_Components[i];
				if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy)
					yield return c;
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!s_PendingDestroy.Contains(obj))
				s_PendingDestroy.Add(obj);
		}

		internal static void FlushDestroys()
		{
			while (s_PendingDestroy.Count > 0)
			{
				Object[] list = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in list)
					if (Object.IsAlive(o))
						DestroyNow(o);
			}
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Components.RemoveAll(c => c.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if ((object)go != null)
				DestroyGameObject(go);
			else if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
			else if (obj is Component)
				DestroyComponent((Component)obj);
			else
				obj.m_Destroyed = true;
		}

		static readonly HashSet<GameObject> s_Destroying = new HashSet<GameObject>();

		static void DestroyGameObject(GameObject go)
		{
			if (!s_Destroying.Add(go))
				return;
			try
			{
				DestroyGameObjectNow(go);
			}
			finally
			{
				s_Destroying.Remove(go);
			}
		}

		static void DestroyGameObjectNow(GameObject go)
		{
			if (go.activeInHierarchy)
				Deactivate(go);
			List<GameObject> all = new List<GameObject>();
			CollectSubtree(go, all, true);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && !mb.m_Destroyed)
					{
						Coroutines.StopAll(mb);
						Coroutines.CancelInvoke(mb, null);
						if (mb.m_Awoken)
							Messages.Call(mb, "OnDestroy");
					}
				}
			}
			if (go.m_Destroyed)
				return;
			Transform parent = go.m_Transform.m_Parent;
			if ((object)parent != null)
				parent.m_Children.Remove(go.m_Transform);
			else if (go.m_Scene != null)
				go.m_Scene.m_Roots.Remove(go);
			foreach (GameObject g in all)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components)
					c.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				Coroutines.StopAll(mb);
				Coroutines.CancelInvoke(mb, null);
				Sleep(mb);
				if (mb.m_Awoken)
					Messages.Call(mb, "OnDestroy");
			}
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		/// <summary>OnApplicationQuit to every behaviour on an active object.</summary>
		internal static void SendQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					Messages.Call(mb, "OnApplicationQuit");
		}
	}
}
