// One live instance per type: registered when it wakes, found through Instance, never created on demand.
using UnityEngine;

namespace Discord
{
	public class Singleton<T> : ExtendedMonoBehaviour where T : MonoBehaviour
	{
		private static T s_Instance = null;
		private static VoidDelegate s_CallWhenInstanced = null;

		/// <summary>
		/// Null until an instance has woken, and again once it is destroyed.
		/// </summary>
		public static T Instance { get { return s_Instance; } }
		public static bool Exists { get { return s_Instance != null; } }

		/// <summary>
		/// Calls now when the instance exists, otherwise once it registers.
		/// </summary>
		public static void CallWhenInstanced(VoidDelegate call)
		{
			if (Exists)
			{
				call();
			}
			else
			{
				s_CallWhenInstanced += call;
			}
		}

		protected virtual void Awake()
		{
			Register();
		}

		protected virtual void OnEnable()
		{
			Register();
		}

		protected virtual void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
		}

		private void Register()
		{
			if (s_Instance == null)
			{
				s_Instance = this as T;
				VoidDelegate calls = s_CallWhenInstanced;
				s_CallWhenInstanced = null;
				if (calls != null)
				{
					calls();
				}
			}
		}
	}
}
