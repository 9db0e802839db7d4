/*
 * Finds the outermost objects in a hierarchy. A marker counts as root when no ancestor has a
 * marker, and nested prefab components are collected by the same ancestor test.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	public class NestedMarker : MonoBehaviour
	{
		public bool IsRootNestedMarker()
		{
			Transform current = transform.parent;

			bool isRoot = true;
			// The walk ends at the first ancestor that has a marker, or above the scene root.
			while (isRoot && current != null)
			{
				if (current.GetComponent<NestedMarker>() != null)
				{
					isRoot = false;
				}
				else
				{
					current = current.parent;
				}
			}

			return isRoot;
		}

		/// <summary>
		/// Fills target with the root nested prefabs.
		/// </summary>
		/// <returns>
		/// The counted root nested prefabs.
		/// </returns>
		public int GetRootNestedPrefabs( ref List<NestedPrefabBase> target )
		{
			int count = 0;

			// Without the includeInactive flag, inactive descendants are skipped.
			NestedPrefabBase[] nested = GetComponentsInChildren<NestedPrefabBase>();

			foreach (NestedPrefabBase nestedP in nested)
			{
				if (nestedP.IsRootNestedPrefab())
				{
					target.Add( nestedP );
					++count;
				}
			}

			return count;
		}
	}
}
