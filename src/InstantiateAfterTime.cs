/// <summary>
/// Spawns pooled copies of a prefab under an anchor object, once when the level-loaded event
/// arrives and again each time a countdown finishes. Spawned objects are queued oldest first, and
/// older ones return to the pool once the queue exceeds m_MaxInstances. One of two events is
/// signalled depending on whether earlier instances existed.
/// </summary>
public class InstantiateAfterTime : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject m_PrefabToInstantiate;
	public UnityEngine.GameObject m_InstaniatePosition;
	public float m_RespawnTime = 10.0f;
	
	private System.Collections.Generic.Queue<UnityEngine.GameObject> m_Instances = new System.Collections.Generic.Queue<UnityEngine.GameObject>();
	public int m_MaxInstances = 10;
	
	private Discord.GameEvent m_OnInstantiate = new Discord.GameEvent();
	private Discord.GameEvent m_OnReInstantiate = new Discord.GameEvent();
	// Use this for initialization
	void Start ()
	{
		// The listener is only registered after boot, while OnDisable stops listening in every
		// case.
		if (Discord.BootLoader.Booted)
		{
			Discord.GameFlow.ListenForEvent("LevelLoaded", this, OnLevelLoadedEvent);
		}
	}
	
	void OnLevelLoadedEvent(UnityEngine.Object context)
	{
		// spawn asap
		SpawnInstance();
	}

	public void StartCountdown()
	{
		// stop other timers that were already running
		StopAllCoroutines();
		// start timer
        StartCoroutine(WaitAndSpawn(m_RespawnTime));
	}
	
	void SpawnInstance()
	{
        UnityEngine.GameObject inst = Discord.ObjectPoolManager.Pop(m_PrefabToInstantiate, m_InstaniatePosition.transform.position, m_InstaniatePosition.transform.rotation);
		// Parenting to the anchor makes each instance follow it.
		inst.transform.SetParent(m_InstaniatePosition.transform);

		// This is read before the enqueue, so the first spawn signals m_OnInstantiate and every
		// later one signals m_OnReInstantiate, even when trimming leaves a single instance.
		bool dirty = m_Instances.Count > 0;
		m_Instances.Enqueue(inst);
		
		// Oldest instances go back to the pool first; with a max of 0 the new instance itself is
		// removed.
		while (m_Instances.Count > m_MaxInstances)
		{
			UnityEngine.GameObject old = m_Instances.Dequeue();
			Discord.ObjectPoolManager.Push(old);
		}
		
		if (dirty)
		{
			m_OnReInstantiate.Signal();
		}
		else
		{
			m_OnInstantiate.Signal();
		}
	}
	
    System.Collections.IEnumerator WaitAndSpawn(float waitTime)
    {
        yield return Discord.YieldUtils.Seconds(waitTime);
		SpawnInstance();
    }

    private void OnDisable()
    {
        Discord.GameFlow.StopListening(this);
    }
}
