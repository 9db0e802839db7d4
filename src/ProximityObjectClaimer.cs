/*
 * Periodically overlaps a sphere around this object and claims, for this game object, each enabled
 * ClaimableObject whose type name is listed. Any previously claimed object not found in the latest
 * scan is unclaimed. m_ClaimedObjects records successful claims, and disabling stops the scan and
 * releases every recorded claim.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

public class ProximityObjectClaimer : ExtendedMonoBehaviour
{	
	public float m_ScaledRadius = 4.0f;
	public float m_MinimumRadius = 15.0f;
	public float m_MaximumRadius = 30.0f;
	public LayerMask m_LayerMask;
	public List<string> m_TypesToClaim = new List<string>();
    private HashSet<string> m_NameSet;

    private List<ClaimableObject> m_ClaimedObjects = new List<ClaimableObject>();

    private float SearchRadius
    {
        get
        {
            // Example: 4 × an x scale of 5 gives 20, which stays inside [15, 30]; an x scale of 2
            // gives 8, which is raised to 15.
            return Mathf.Clamp(m_ScaledRadius * transform.lossyScale.x, m_MinimumRadius, m_MaximumRadius);
        }
    }
	
    void OnEnable()
	{
		if(BootLoader.Booted)
        {
            // Rebuilt on every enable, so changes to m_TypesToClaim apply after re-enabling.
            m_NameSet = new HashSet<string>();
            for(int i = 0, iEnd = m_TypesToClaim.Count; i < iEnd; ++i)
            {
                m_NameSet.Add(m_TypesToClaim[i]);
            }

	        StartCoroutine(ProximityObjectClaimer_OccasionalUpdate());
        }
	}

    void OnDisable()
    {
        StopAllCoroutines();
        
        for(int i = m_ClaimedObjects.Count - 1; i >= 0; --i)
        {
            if(m_ClaimedObjects[i] != null)
            {
                m_ClaimedObjects[i].Unclaim(this.gameObject, false);
            }
        }
        
        m_ClaimedObjects.Clear();
    }

	private IEnumerator ProximityObjectClaimer_OccasionalUpdate()
	{
        int collidersCount;
		while(true)
        {
			// Only the first collidersCount entries of the returned array are valid for this scan.
			Collider[] cols = PhysicsUtils.OverlapSphereNonAlloc(transform.position, SearchRadius, m_LayerMask, QueryTriggerInteraction.Collide, out collidersCount);

			HashSet<ClaimableObject> claimables = TempObjects.Get<HashSet<ClaimableObject>>();
			
            for(int i = 0; i < collidersCount; ++i)
            {
                ClaimableObject claimable = cols[i].gameObject.GetComponent<ClaimableObject>();
                if(claimable != null && claimable.enabled && m_NameSet.Contains(claimable.m_TypeName))
                {                            
                    claimables.Add(claimable);
                    
                    // A claim is attempted on every scan for each match in range; only a true
                    // result is recorded.
                    if(claimable.Claim(gameObject, false))
                    {
                        m_ClaimedObjects.Add(claimable);
                    }
                }
            }

            // Walks backwards so that RemoveAt does not skip the next entry.
            for(int i = m_ClaimedObjects.Count - 1; i >= 0; --i)
            {
                var obj = m_ClaimedObjects[i];
                
                if(!claimables.Contains(obj))
                {
                    obj.Unclaim(gameObject, false);
                    m_ClaimedObjects.RemoveAt(i);
                }
            }
            
            
            // Cleared before it goes back to the pool, so the next scan starts empty.
            claimables.Clear();
            TempObjects.Release(claimables);
		
			yield return YieldUtils.Seconds(0.2f, 0.3f);
		}
	}
}
