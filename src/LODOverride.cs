/*
 * Holds a preferred LOD set index; the default of -1 lies outside any valid index.
 */
using UnityEngine;

public class LODOverride : MonoBehaviour
{
	public int m_IdealLODSet = -1;
}
