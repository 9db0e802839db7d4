/// <summary>
/// Keeps the player forced into m_TransformPrefab while the player, or an owned bubble, is inside
/// this trigger, and keeps re-queueing the bubbles inside it for the same transform change.
/// OnCollect and OnSquander update the shared m_Player reference and m_BubbleSet, then start or
/// stop two coroutines whose handles are kept so that at most one of each runs.
/// AttemptTransformPlayer chooses between a single permanent force and the KeepTransformed routine,
/// which renews a timed force every frame. KeepBubblesTransformed caches the nearest player's
/// BubbleTransformChanger and hands it the current bubble list until that changer is gone. Start
/// must run first so that a collector exists.
/// </summary>
public class ForceTransformTrigger : Discord.ExtendedMonoBehaviour
{
	private Discord.GameEvent m_Triggered = new Discord.GameEvent();
	
	public UnityEngine.GameObject m_TransformPrefab;
	public UnityEngine.GameObject m_OverrideTransform;
	public float m_DurationSeconds = 5f;
	public bool m_Permanent = false;
	public bool m_OnlyRestoreOnGround = false;
	public bool m_BubblesTransformPlayer = true;
	
	private TransformManager m_TransformManager;
	private BubbleTransformChanger m_BubbleChanger;
	
	Discord.OnTriggerCollector m_Collector;
	
	UnityEngine.GameObject m_Player;
	Discord.IndexedSet<Bubble> m_BubbleSet = new Discord.IndexedSet<Bubble>();
	
	private UnityEngine.Coroutine m_KeepTransformedRoutine;
	private UnityEngine.Coroutine m_KeepBubblesRoutine;
	
	private void Start()
	{
		m_Collector = GetComponent<Discord.OnTriggerCollector>();
		if (m_Collector == null)
		{
			m_Collector = gameObject.AddComponent<Discord.OnTriggerCollector>();
			// A collector added here is given the Player and Bubble tags, while a collector
			// already on the object keeps its own tag setup.
			m_Collector.m_TagsToCollect.Set("Player,Bubble");
		}
	}
	
	private void StopKeepTransformed()
	{
		if (m_KeepTransformedRoutine != null)
		{
			StopCoroutine(m_KeepTransformedRoutine);
			m_KeepTransformedRoutine = null;
		}
	}
	
	private void StopKeepBubblesTransformed()
	{
		if (m_KeepBubblesRoutine != null)
		{
			StopCoroutine(m_KeepBubblesRoutine);
			m_KeepBubblesRoutine = null;
		}
	}
	
	private void AttemptTransformPlayer(Discord.PlayerSession player)
	{
		if(m_TransformPrefab == null)
		{
			StopKeepTransformed();
			return;
		}
		
		if (player && player.PlayerRoot)
		{
			m_TransformManager = player.PlayerRoot.GetComponentInChildren<TransformManager>();
			if (m_TransformManager)
			{
				// With an override set, the player is only forced when the active transform is the
				// override or m_TransformPrefab itself; any other active transform stops the
				// renewal routine and leaves the player alone.
				if (m_OverrideTransform != null)
				{
					// Seed transform
					if (m_OverrideTransform != m_TransformManager.ActiveTransformPrefab)
					{
						if (m_TransformPrefab != m_TransformManager.ActiveTransformPrefab)
						{
							StopKeepTransformed();
							return;
						}
					}
				}
				
				// The event fires only when the forced transform actually changes, so repeated
				// entries while already forced do not signal again.
				if (m_TransformManager.ForcedTransform() != m_TransformPrefab)
				{
					m_Triggered.Signal();
				}				
				// Stopping before starting guarantees that a single KeepTransformed routine exists
				// even when attempts repeat.
				StopKeepTransformed();
				
				if (m_Permanent)
				{
					// Permanent mode makes one ForceTransform call with a duration of -1 and
					// starts no renewal routine.
					m_TransformManager.ForceTransform(m_TransformPrefab, -1f, false);
				}
				else
				{
					m_KeepTransformedRoutine = StartCoroutine(KeepTransformed());
				}
			}
		}
	}
	
	System.Collections.IEnumerator KeepBubblesTransformed()
	{
		if (m_BubbleChanger == null)
		{
			// The changer is looked up once from the nearest player and cached, and if none is
			// found the loop below never runs.
			Discord.PlayerSession player = Discord.PlayerSessionManager.GetNearestPlayer(transform.position);
			if (player && player.PlayerRoot)
			{
				m_BubbleChanger = player.PlayerRoot.GetComponentInChildren<BubbleTransformChanger>();
			}
		}
		while (m_BubbleChanger != null)
		{
			// The live set's list is passed on every pass, so bubbles added or removed between
			// waits are picked up on the next queue.
			m_BubbleChanger.QueueBubbleChanges(m_TransformPrefab, m_BubbleSet.List, BubbleTransformChanger.OwnershipCheck.Loose);
			yield return Discord.YieldUtils.Seconds(0.4f, 0.6f);
		}
	}
	
	bool ShouldTransformPlayer(Bubble bub)
	{
		// Unowned bubbles never move the player, but when m_BubblesTransformPlayer is off, owned
		// bubbles still do if the nearest player has a SlinkyController.
		if (!bub.m_Owned) return false;
		if (m_BubblesTransformPlayer) return true;
		
		Discord.PlayerSession player = Discord.PlayerSessionManager.GetNearestPlayer(transform.position);
		if (player && player.PlayerRoot && player.PlayerRoot.GetComponentInChildren<SlinkyController>() != null)
		{
			return true;
		}
		return false;
	}
	
	void OnCollect(UnityEngine.GameObject other)
	{
		if (other.CompareTag("Player"))
		{
			m_Player = other;
			AttemptTransformPlayer(Discord.PlayerSessionManager.GetPlayerFromObject(other, false));
		}
		else if (other.CompareTag("Bubble"))
		{
			Bubble bub = other.GetComponent<Bubble>();
			if (bub)
			{
				// AddUnique is true only for a bubble not yet in the set, and only then is its
				// change time reset; the first bubble into an empty set restarts the bubble
				// routine.
				if (m_BubbleSet.AddUnique(bub))
				{
					bub.m_ChangeTime = 0;
					if (m_BubbleSet.Count == 1)
					{
						StopKeepBubblesTransformed();
						m_KeepBubblesRoutine = StartCoroutine(KeepBubblesTransformed());
					}
				}
				
				if (ShouldTransformPlayer(bub))
				{
					AttemptTransformPlayer(Discord.PlayerSessionManager.GetNearestPlayer(transform.position));
				}
			}
		}
	}
	
	void OnSquander(UnityEngine.GameObject other)
	{
		if (other.CompareTag("Player"))
		{
			m_Player = null;
			// The player reference is cleared before the attempt, so the restarted KeepTransformed
			// loop ends after its first renewal unless owned bubbles remain.
			AttemptTransformPlayer(Discord.PlayerSessionManager.GetPlayerFromObject(other, false));
		}
		else if (other.CompareTag("Bubble"))
		{
			Bubble bub = other.GetComponent<Bubble>();
			if (bub)
			{
				m_BubbleSet.Remove(bub);
			}
		}
		
		// The bubble routine stops only once neither the player nor any bubble is inside.
		if (m_Player == null && m_BubbleSet.Count == 0)
		{
			StopKeepBubblesTransformed();
		}
	}
	
	System.Collections.IEnumerator KeepTransformed()
	{
		bool keepRunning = true;
		while(m_TransformManager && keepRunning)
		{
			// The duration is padded by two maximum frame steps so that the force cannot lapse
			// between renewals, and with a maximumDeltaTime of 0.25 the default 5 seconds becomes
			// 5.5.
			m_TransformManager.ForceTransform(m_TransformPrefab, 
				m_DurationSeconds + UnityEngine.Time.maximumDeltaTime * 2f, m_OnlyRestoreOnGround);
			yield return null;
			
			// Once the player has left, the loop continues only while m_BubblesTransformPlayer is
			// set and the set holds an owned bubble, and the last padded force still runs out
			// after the loop ends.
			if (m_Player == null)
			{
				int count = 0;
				if (m_BubblesTransformPlayer)
				{
					for(int i = 0, n = m_BubbleSet.Count; i < n; i++)
					{
						if (m_BubbleSet[i].m_Owned) count++;
					}
				}
				
				if (count == 0)
				{
					keepRunning = false;
				}
			}
		}
	}
}
