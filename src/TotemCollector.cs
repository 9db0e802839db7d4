/*
 * Delivers the totems held in the player's TotemManager to a collect point. Touching the trigger
 * while a totem is held moves every held totem there, swaps each to its rigidbody form, sets the
 * prize spawner's run time and spawn delay from the totems' reward values, clears the slots and
 * runs the prize spawner. Pressing Fire4 instead drops the held totems at the collect point
 * without a prize. Both paths turn this object's box collider off for five seconds.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class TotemCollector : MonoBehaviour 
{
	public GameObject m_EyeTrigger;
	public TotemManager m_TotemManager;
	public GameObject m_PrizeSpawner;
	public GameObject m_CollectPoint;
	/// <summary>
	/// Sum of the delivered totems' reward times; GiveBubbles keeps the prize spawner on for this
	/// long.
	/// </summary>
	private float m_SpawnerTime;

	// Use this for initialization
	void Start () 
	{	
		m_EyeTrigger = GameObject.FindWithTag ("Player");
		m_TotemManager = m_EyeTrigger.GetComponent<TotemManager>();
		m_PrizeSpawner.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// On the Fire4 path the slots are cleared one by one here rather than through
		// NullifyTotems, and no prize is given.
		if(Input.GetButtonDown("Fire4") && m_TotemManager.CurrentTotem != null)
		{
			m_TotemManager.CurrentTotem.transform.parent = m_CollectPoint.transform;
			m_TotemManager.CurrentTotem.GetComponent<CapsuleCollider>().enabled = false;
			// Each rigidbody form takes the pose of its collectible form before the swap, so it
			// starts where the totem was shown.
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_RigidbodyObject.transform.position = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_CollectibleObject.transform.position;
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_RigidbodyObject.transform.rotation = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_CollectibleObject.transform.rotation;			
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
			m_TotemManager.CurrentTotem = null;
			if(m_TotemManager.Totem2 != null)
			{
				m_TotemManager.Totem2.transform.parent = m_CollectPoint.transform;
				m_TotemManager.Totem2.GetComponent<CapsuleCollider>().enabled = false;
				m_TotemManager.Totem2.GetComponent<Totem>().m_RigidbodyObject.transform.position = m_TotemManager.Totem2.GetComponent<Totem>().m_CollectibleObject.transform.position;
				m_TotemManager.Totem2.GetComponent<Totem>().m_RigidbodyObject.transform.rotation = m_TotemManager.Totem2.GetComponent<Totem>().m_CollectibleObject.transform.rotation;				
				m_TotemManager.Totem2.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
				m_TotemManager.Totem2.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
				m_TotemManager.Totem2 = null;
			}

			if(m_TotemManager.Totem3 != null)
			{

				m_TotemManager.Totem3.transform.parent = m_CollectPoint.transform;
				m_TotemManager.Totem3.GetComponent<CapsuleCollider>().enabled = false;
				m_TotemManager.Totem3.GetComponent<Totem>().m_RigidbodyObject.transform.position = m_TotemManager.Totem3.GetComponent<Totem>().m_CollectibleObject.transform.position;
				m_TotemManager.Totem3.GetComponent<Totem>().m_RigidbodyObject.transform.rotation = m_TotemManager.Totem3.GetComponent<Totem>().m_CollectibleObject.transform.rotation;				
				m_TotemManager.Totem3.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
				m_TotemManager.Totem3.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
				m_TotemManager.Totem3 = null;
			}
			StartCoroutine(DisableAndEnable(5f));
			
		}	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag ("Player") && m_TotemManager.CurrentTotem != null)
		{
			// Unlike the Fire4 path, each totem is moved onto the collect point itself and keeps
			// its capsule collider enabled.
			m_TotemManager.CurrentTotem.transform.parent = m_CollectPoint.transform;
			m_TotemManager.CurrentTotem.transform.position = m_CollectPoint.transform.position;
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
			m_TotemManager.CurrentTotem.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
			
			if(m_TotemManager.Totem2 != null)
			{
				m_TotemManager.Totem2.transform.parent = m_CollectPoint.transform;
				m_TotemManager.Totem2.transform.position = m_CollectPoint.transform.position;
				m_TotemManager.Totem2.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
				m_TotemManager.Totem2.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
			}
			
			if(m_TotemManager.Totem3 != null)
			{
				m_TotemManager.Totem3.transform.parent = m_CollectPoint.transform;
				m_TotemManager.Totem3.transform.position = m_CollectPoint.transform.position;
				m_TotemManager.Totem3.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
				m_TotemManager.Totem3.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);		
			}
			
			// Both setters read the slots, so they must run before NullifyTotems empties them.
			SetPrizeSpawnerTime();
			SetPrizeSpawnerSpawnDelay();
			NullifyTotems();
			// Both start in the same frame: the collider stays off for five seconds while the
			// prize spawner runs for m_SpawnerTime, which may be longer or shorter.
			StartCoroutine(DisableAndEnable(5f));                  
			StartCoroutine(GiveBubbles(m_SpawnerTime));
		}
	}
	
	IEnumerator DisableAndEnable(float waitTime)
	{
		// Turning the box collider off keeps a second delivery from firing while this wait runs.
		gameObject.GetComponent<BoxCollider>().enabled = false;
        yield return YieldUtils.Seconds (waitTime);
        gameObject.GetComponent<BoxCollider>().enabled = true;
	}
	
	IEnumerator GiveBubbles(float waitTime)
    {
		m_PrizeSpawner.SetActive(true);
		yield return YieldUtils.Seconds (waitTime);
		m_PrizeSpawner.SetActive(false);
	}
	
	public void SetPrizeSpawnerTime()
	{
		// Each later check overwrites the earlier value with a longer sum. Example: reward times
		// 5, 5 and 3 give 5, then 10, then 13.
		if(m_TotemManager.CurrentTotem != null)
		{
			m_SpawnerTime = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardTime;
		}
		
		if(m_TotemManager.Totem2 != null)
		{
			m_SpawnerTime = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardTime + m_TotemManager.Totem2.GetComponent<Totem>().m_rewardTime;
		}
		
		if(m_TotemManager.Totem3 != null)
		{
			m_SpawnerTime = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardTime + m_TotemManager.Totem2.GetComponent<Totem>().m_rewardTime + m_TotemManager.Totem3.GetComponent<Totem>().m_rewardTime;
		}
	}

    public void SetPrizeSpawnerSpawnDelay()
    {

        if (m_TotemManager.CurrentTotem != null)
        {
            // With one totem the delay is just that totem's own value.
            m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardSpawnDelay;
        }

        // In the nested form below, the inner assignments briefly store single delays in
        // m_SpawnDelay, but the outer assignment runs last, so the sum is what remains.
        if (m_TotemManager.Totem2 != null)
        {
            // Delays add up as the reward times do. Example: 0.2 and 0.2 give 0.4.
            m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardSpawnDelay + (m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.Totem2.GetComponent<Totem>().m_rewardSpawnDelay);
        }

        if (m_TotemManager.Totem3 != null)
        {

            // Example: three totems at 0.2 each give 0.6.
            m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.CurrentTotem.GetComponent<Totem>().m_rewardSpawnDelay + (m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.Totem2.GetComponent<Totem>().m_rewardSpawnDelay) + (m_PrizeSpawner.GetComponent<BubbleSpawner>().m_SpawnDelay = m_TotemManager.Totem3.GetComponent<Totem>().m_rewardSpawnDelay);
        }
    }

    public void NullifyTotems()
	{
		// Empties all three slots; the checks only skip slots that are already null. With
		// CurrentTotem gone, TotemManager disables EyeParent's MassModifier on its next Update.
		if(m_TotemManager.CurrentTotem != null)
		{
			m_TotemManager.CurrentTotem = null;
		}
		
		if(m_TotemManager.Totem2 != null)
		{
			m_TotemManager.Totem2 = null;
		}
		
		if(m_TotemManager.Totem3 != null)
		{
			m_TotemManager.Totem3 = null;
		}
	}
}
