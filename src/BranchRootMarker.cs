using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the root of a branch of the hierarchy: the static lookups search below the nearest
/// ancestor (or self) carrying a marker, or below the top of the hierarchy when none does.
/// </summary>
public class BranchRootMarker : MonoBehaviour
{
	static Transform GetBranchRoot(Transform from)
	{
		for (Transform current = from; current != null; current = current.parent)
		{
			if (current.GetComponent<BranchRootMarker>() != null)
			{
				return current;
			}
		}
		return from.root;
	}

	public static T GetComponentFromBranchRoot<T>(Transform from, bool includeInactive = false)
	{
		return GetBranchRoot(from).GetComponentInChildren<T>(includeInactive);
	}

	public static void GetComponentsFromBranchRoot<T>(Transform from, List<T> results, bool includeInactive)
	{
		GetBranchRoot(from).GetComponentsInChildren<T>(includeInactive, results);
	}
}
