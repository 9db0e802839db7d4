// Base of the framework's behaviours: component, child and reference look-ups shared by its subclasses.
using UnityEngine;

namespace Discord
{
	public class ExtendedMonoBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Returns the T on the object, adding one when it is missing and addIfMissing is set.
		/// </summary>
		public static T CheckForOrAddComponent<T>(GameObject obj, bool addIfMissing = true) where T : Component
		{
			T comp = obj.GetComponent<T>();
			if (comp == null && addIfMissing)
			{
				comp = obj.AddComponent<T>();
			}
			return comp;
		}

		/// <summary>
		/// Returns the direct child of that name, creating it under parent when there is none.
		/// </summary>
		public static GameObject CheckForOrAddChild(GameObject parent, string name)
		{
			Transform root = parent.transform;
			for (int i = 0; i < root.childCount; ++i)
			{
				Transform child = root.GetChild(i);
				if (child.name == name)
				{
					return child.gameObject;
				}
			}
			GameObject newChild = new GameObject(name);
			newChild.transform.SetParent(root, false);
			return newChild;
		}

		/// <summary>
		/// Destroy at run time; DestroyImmediate in the editor outside play.
		/// </summary>
		public static void CorrectDestroy(Object obj)
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				DestroyImmediate(obj);
			}
			else
			{
				Destroy(obj);
			}
		}

		/// <summary>
		/// Depth-first search of the descendants of root (root itself excluded).
		/// </summary>
		public static Transform FindTransformInChildrenOnly(Transform root, string name)
		{
			for (int i = 0; i < root.childCount; ++i)
			{
				Transform found = FindInChildren(root.GetChild(i), name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Depth-first search of root and its descendants.
		/// </summary>
		public static Transform FindInChildren(Transform root, string name)
		{
			if (root.name == name)
			{
				return root;
			}
			return FindTransformInChildrenOnly(root, name);
		}

		public Transform FindInChildren(string name)
		{
			return FindTransformInChildrenOnly(transform, name);
		}

		public GameObject GetChildGameObject(string name)
		{
			Transform child = FindTransformInChildrenOnly(transform, name);
			return child != null ? child.gameObject : null;
		}

		/// <summary>
		/// First component implementing T on t or its ancestors.
		/// </summary>
		public static T GetInterfaceInParent<T>(Transform t) where T : class
		{
			for (; t != null; t = t.parent)
			{
				foreach (Component comp in t.GetComponents<Component>())
				{
					T found = comp as T;
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// First component implementing T on t or its descendants.
		/// </summary>
		public static T GetInterfaceInChildren<T>(Transform t) where T : class
		{
			foreach (Component comp in t.GetComponentsInChildren<Component>(true))
			{
				T found = comp as T;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Fills an empty field with a T from this object or its parents; failing that, for a claimed
		/// player-specific object, from its player's root. Returns whether the field is set.
		/// </summary>
		public bool ConnectReference<T>(ref T field) where T : Component
		{
			if (field == null)
			{
				field = this.GetComponentInParents<T>();
				PlayerSpecificMonoBehaviour playerSpecific = this as PlayerSpecificMonoBehaviour;
				if (field == null && playerSpecific != null && playerSpecific.IsClaimed && playerSpecific.Player.PlayerRoot != null)
				{
					field = playerSpecific.Player.PlayerRoot.GetComponentInChildren<T>();
				}
			}
			return field != null;
		}

		public bool ConnectOrAddReference<T>(ref T field) where T : Component
		{
			if (!ConnectReference(ref field))
			{
				field = gameObject.AddComponent<T>();
			}
			return field != null;
		}

		public bool ConnectChildReference<T>(ref T field) where T : Component
		{
			if (field == null)
			{
				field = GetComponentInChildren<T>(true);
			}
			return field != null;
		}

		public void DisableComponentsInChildren<T>() where T : Behaviour
		{
			foreach (T comp in GetComponentsInChildren<T>(true))
			{
				comp.enabled = false;
			}
		}

		public void EnableComponentsInChildren<T>() where T : Behaviour
		{
			foreach (T comp in GetComponentsInChildren<T>(true))
			{
				comp.enabled = true;
			}
		}
	}
}
