using UnityEngine;

/// <summary>
/// Barrier of a music stem; DirectDisable takes it out of the scene at once.
/// </summary>
public class MusicStemBouncer : MonoBehaviour
{
	public void DirectDisable()
	{
		gameObject.SetActive(false);
	}
}
