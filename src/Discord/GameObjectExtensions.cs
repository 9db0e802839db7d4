// Extension forms of the ExtendedMonoBehaviour helpers, for GameObjects and Components.
using UnityEngine;

namespace Discord
{
	public static class GameObjectExtensions
	{
		public static T CheckForOrAddComponent<T>(this GameObject obj, bool addIfMissing = true) where T : Component
		{
			return ExtendedMonoBehaviour.CheckForOrAddComponent<T>(obj, addIfMissing);
		}

		public static void CorrectDestroy(this Object obj)
		{
			ExtendedMonoBehaviour.CorrectDestroy(obj);
		}

		public static void RemoveComponent<T>(this GameObject obj) where T : Component
		{
			T comp = obj.GetComponent<T>();
			if (comp != null)
			{
				ExtendedMonoBehaviour.CorrectDestroy(comp);
			}
		}

		/// <summary>
		/// First T on this object or any ancestor, active or not.
		/// </summary>
		public static T GetComponentInParents<T>(this Component comp) where T : Component
		{
			for (Transform t = comp.transform; t != null; t = t.parent)
			{
				T found = t.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The T components on the direct children only.
		/// </summary>
		public static T[] GetComponentsInFirstChildren<T>(this Component comp) where T : Component
		{
			System.Collections.Generic.List<T> found = new System.Collections.Generic.List<T>();
			Transform root = comp.transform;
			for (int i = 0; i < root.childCount; ++i)
			{
				found.AddRange(root.GetChild(i).GetComponents<T>());
			}
			return found.ToArray();
		}

		public static T GetInterfaceInParent<T>(this Component comp) where T : class
		{
			return ExtendedMonoBehaviour.GetInterfaceInParent<T>(comp.transform);
		}
	}
}
