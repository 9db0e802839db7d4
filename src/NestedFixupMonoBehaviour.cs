using UnityEngine;

/// <summary>
/// Nested fix-up mono behaviour.
/// Use this if you want to make changed to a nested prefab after the state has been built.
/// </summary>
public class NestedFixupMonoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Called from BuildThis only when the fixup sits on the same object as the nested prefab being
	/// built.
	/// </summary>
	public virtual void OnBuildStarted() {}

	/// <summary>
	/// Runs after this object's own build and its child jobs have been queued ahead of it.
	/// </summary>
	public virtual void OnBuildComplete() {}
}
