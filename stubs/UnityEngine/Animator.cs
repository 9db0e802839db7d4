// Stand-in for the Unity engine: Animator (parameters and current state kept, no state machine) and its controller, clips and events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;

		internal int m_Hash;
		internal bool m_Hashed;

		/// <summary>The name's hash, or the id it was set by when the name was never hashed here.</summary>
		public int nameHash { get { return m_Hashed ? m_Hash : Animator.StringToHash(name); } }
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash;
		public int shortNameHash;
		public int tagHash;
		public float normalizedTime;
	}

	[Serializable]
	public class AnimationEvent
	{
		public string functionName;
		public string stringParameter;
	}

	public class AnimationClip : Object
	{
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	/// <summary>An asset: the clips it plays and the parameters it declares.</summary>
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
	}

	public class Animator : Behaviour
	{
		class Value
		{
			public int id;
			public AnimatorControllerParameter param;
			public float f;
			public int i;
			public bool b;
		}

		static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

		[SerializeField] private RuntimeAnimatorController m_Controller;

		// Runtime state: not copied by Instantiate.
		[NonSerialized] private RuntimeAnimatorController m_Declared;
		[NonSerialized] private List<Value> m_Values = new List<Value>();
		[NonSerialized] private AnimatorStateInfo[] m_States = new AnimatorStateInfo[1];

		/// <summary>FNV-1a over the UTF-16 code units; the same name always gives the same id.</summary>
		public static int StringToHash(string name)
		{
			if (name == null)
				return 0;
			uint h = 2166136261;
			foreach (char c in name)
			{
				h = (h ^ c) * 16777619;
			}
			int hash = (int)h;
			lock (s_Names)
			{
				s_Names[hash] = name;
			}
			return hash;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		/// <summary>True once the Animator is active and enabled (a controller is not required).</summary>
		public bool isInitialized { get { return isActiveAndEnabled; } }

		public int layerCount { get { return m_States.Length; } }

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				Declare();
				AnimatorControllerParameter[] result = new AnimatorControllerParameter[m_Values.Count];
				for (int i = 0; i < result.Length; i++)
					result[i] = m_Values[i].param;
				return result;
			}
		}

		public int parameterCount { get { Declare(); return m_Values.Count; } }

		// Merges in the parameters the controller declares, once per controller.
		void Declare()
		{
			if (m_Declared == m_Controller || m_Controller == null)
				return;
			m_Declared = m_Controller;
			if (m_Controller.parameters == null)
				return;
			foreach (AnimatorControllerParameter p in m_Controller.parameters)
			{
				if (Find(p.nameHash) == null)
					m_Values.Add(Make(p.nameHash, p.name, p.type));
			}
		}

		static Value Make(int id, string name, AnimatorControllerParameterType type)
		{
			return new Value { id = id, param = new AnimatorControllerParameter { name = name, type = type, m_Hash = id, m_Hashed = true } };
		}

		Value Find(int id)
		{
			for (int i = 0; i < m_Values.Count; i++)
			{
				if (m_Values[i].id == id)
					return m_Values[i];
			}
			return null;
		}

		// A parameter is declared the first time it is set; a set of another type than declared is ignored.
		Value Get(int id, AnimatorControllerParameterType type)
		{
			Declare();
			Value v = Find(id);
			if (v == null)
			{
				string name;
				lock (s_Names)
				{
					s_Names.TryGetValue(id, out name);
				}
				v = Make(id, name, type);
				m_Values.Add(v);
			}
			return v.param.type == type ? v : null;
		}

		public void SetFloat(int id, float value) { Value v = Get(id, AnimatorControllerParameterType.Float); if (v != null) v.f = value; }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetInteger(int id, int value) { Value v = Get(id, AnimatorControllerParameterType.Int); if (v != null) v.i = value; }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Value v = Get(id, AnimatorControllerParameterType.Bool); if (v != null) v.b = value; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetTrigger(int id) { Value v = Get(id, AnimatorControllerParameterType.Trigger); if (v != null) v.b = true; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Value v = Get(id, AnimatorControllerParameterType.Trigger); if (v != null) v.b = false; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }

		public float GetFloat(int id) { Declare(); Value v = Find(id); return v != null ? v.f : 0f; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public int GetInteger(int id) { Declare(); Value v = Find(id); return v != null ? v.i : 0; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		/// <summary>Reads a bool or a trigger (true while set).</summary>
		public bool GetBool(int id) { Declare(); Value v = Find(id); return v != null && v.b; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }

		/// <summary>Records the state (by name hash) as current on the layer (-1: the first layer).</summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			int l = layer < 0 ? 0 : layer;
			m_States[l] = new AnimatorStateInfo
			{
				fullPathHash = stateNameHash,
				shortNameHash = stateNameHash,
				normalizedTime = normalizedTime
			};
		}

		/// <summary>No blending: the state becomes current at once, from its start.</summary>
		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(StringToHash(stateName), -1, 0f);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return m_States[layerIndex];
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}
	}
}
