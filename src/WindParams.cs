using UnityEngine;

/// <summary>
/// Wind for the WindVolumes below this object: each takes m_WindOverride when enabled.
/// </summary>
public class WindParams : MonoBehaviour
{
	public Vector3 m_WindOverride;
}
