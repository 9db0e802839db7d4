/*
 * Gathers the active, enabled spawn locations and picks one of them at random.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	public class SpawnLocation : MonoBehaviour
	{
		public static List <SpawnLocation> FindAllSpawnLocations ()
		{
			List<SpawnLocation> locations = ObjectUtils.FindAllObjects<SpawnLocation> (false);

			// remove disabled spawn points

			for (int i = locations.Count - 1; i >= 0; i--)
			{
				// Walks backwards so RemoveAt never shifts entries not yet checked.
				if (!locations [i].isActiveAndEnabled)
				{
					locations.RemoveAt (i);
				}
			}

			return locations;
		}

		public static SpawnLocation GetRandomSpawnLocation ()
		{
			List <SpawnLocation> spawnables = FindAllSpawnLocations ();

			if (spawnables.Count > 0)
			{
				// With int arguments the upper bound is excluded, so each index is equally likely;
				// null means there is no location.
				return spawnables [Random.Range (0, spawnables.Count)];
			}

			return null;
		}
	}
}
