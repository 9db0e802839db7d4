using UnityEngine;

/// <summary>
/// Base for components that gate a BubbleSpawner on the same object: told when the spawner is
/// enabled or disabled, and asked before each spawn. The base allows every spawn.
/// </summary>
public class BaseBubbleSpawnModifier : MonoBehaviour
{
	public virtual void OnSpawnerEnabled(BubbleSpawner spawner)
	{
	}

	public virtual void OnSpawnerDisabled(BubbleSpawner spawner)
	{
	}

	public virtual bool CanSpawnBubble(BubbleSpawner spawner)
	{
		return true;
	}
}
