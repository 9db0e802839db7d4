/*
 * Claims nearby ClaimableObject components in time with the music. StartClaiming gathers matching
 * objects within m_MaximumRadius, filtered by layer mask, type name and whether they accept this
 * kind of claim. It sorts them relative to this position and starts ClaimAllChain, which claims
 * one at a time at a randomly chosen rate per beat. Unclaim stops the chain, releases every
 * gathered object, and resets the shared list and counter.
 */
using UnityEngine;
using Discord;
using System.Collections;
using System.Collections.Generic;

public class ObjectClaimer : MusicSyncMonoBehaviour
{
    public LayerMask m_LayerMask;
    public float m_RadiusIncrement = 50f;
    public float m_MaximumRadius = 200f;
    public List<string> m_TypesToClaim = new List<string>();
    public List<int> m_ClaimsPerBeat = new List<int>();
    private bool m_IsPermanent = true;
    private bool m_ForceClaim = false;
    private int m_ClaimedObjects = 0;
    private HashSet<string> m_NameSet = new HashSet<string>();
    private List<ClaimableObject> m_ClaimableObjects = new List<ClaimableObject>();

    private GameEvent m_StartClaiming = new GameEvent();
    private GameEvent m_ClaimedObject = new GameEvent();
    private GameEvent m_Unclaim = new GameEvent();
    private GameEvent m_UnclaimSuccess = new GameEvent();

    public bool IsPermanent { get { return m_IsPermanent; } }

    private void Awake()
    {
        // An empty inspector list gets default rates of 8, 12 and 16 claims per beat.
        if (m_ClaimsPerBeat.Count == 0) {
            m_ClaimsPerBeat.Add(8);
            m_ClaimsPerBeat.Add(12);
            m_ClaimsPerBeat.Add(16);
        }
    }

    ///<summary><c>StartClaiming</c> gathers nearby claimable objects and starts claiming them on the beat</summary>
    public void StartClaiming(bool isPermanent)
    {
        // Stopping coroutines first keeps an earlier ClaimAllChain from running alongside the new
        // one.
        StopAllCoroutines();
        m_StartClaiming.Signal();
        m_IsPermanent = isPermanent;

        m_NameSet.Clear();
        int typeCount = m_TypesToClaim.Count;
        for (int i = 0; i < typeCount; ++i) {
            m_NameSet.Add(m_TypesToClaim[i]);
        }

        int overlapCount;
        var hitColliders = PhysicsUtils.OverlapSphereNonAlloc(
            transform.position, m_MaximumRadius, m_LayerMask, QueryTriggerInteraction.Collide, out overlapCount);
        
        m_ClaimableObjects.Clear();
        for (int i = 0; i < overlapCount; ++i) {
            var claimableObject = hitColliders[i].GetComponent<ClaimableObject>();
            // An object is kept only if it has a ClaimableObject, accepts a claim of this
            // permanence, and has a type name listed in m_TypesToClaim.
            if (claimableObject &&
                claimableObject.CanBeClaimed(isPermanent) &&
                m_NameSet.Contains(claimableObject.m_TypeName)) {
                m_ClaimableObjects.Add(claimableObject);
            }
        }
        m_ClaimableObjects.Sort(new CollectionUtils.ComponentDistanceComparer<ClaimableObject>(transform.position));
        StartCoroutine(ClaimAllChain());
   }

    public void Claim(int maxObjects)
    {
        int claimCount = 0;
        int objectCount = m_ClaimableObjects.Count;
        // Each call scans from the start of the list, so Claim(1) takes the first object, in
        // sorted order, that accepts the claim.
        for (int i = 0; i < objectCount && claimCount < maxObjects; ++i) {
            // An object already claimed elsewhere takes this claimer as another owner; one this
            // claimer already owns is refused and does not count toward maxObjects.
            if (m_ClaimableObjects[i].Claim(gameObject, IsPermanent)) {
                ++m_ClaimedObjects;
                m_ClaimedObject.Signal();
                ++claimCount;
            }
        }
    }

    public void Unclaim(bool force = false)
    {
        StopAllCoroutines();
        int unClaimCount = m_ClaimableObjects.Count;
        m_Unclaim.Signal();
        // The success event fires only when there was at least one gathered object to release.
        m_UnclaimSuccess.SignalIfTrue(unClaimCount > 0);
        
        // Only re-enable objects that were actually claimed by this object.
        for (int i = 0; i < unClaimCount; ++i) {
            m_ClaimableObjects[i].Unclaim(gameObject, force);
        }
        m_ClaimableObjects.Clear();
        m_ClaimedObjects = 0;
    }

    public void ToggleClaimed()
    {
        // Alternates between gathering and claiming everything at once, and a forced release on
        // the next call.
        if (m_ForceClaim) {
            Unclaim(true);
        } else {
            StartClaiming(IsPermanent);
            Claim(int.MaxValue);
        }
        m_ForceClaim = !m_ForceClaim;
    }
    
    private int GetRandomClaimsPerBeat()
    {
        int claimsPerBeat = 8;
        if (m_ClaimsPerBeat.Count > 0) {
            // Range with int bounds excludes the upper bound, so any index of the list can be
            // picked.
            claimsPerBeat = m_ClaimsPerBeat[
                UnityEngine.Random.Range(0, m_ClaimsPerBeat.Count)];
        }
        return claimsPerBeat;
    }

    private IEnumerator ClaimAllChain()
    {
        float timeBeforeBeat = SyncController.TimeBeforeBeat;
        int claimsPerBeat = GetRandomClaimsPerBeat();
        float BeatTime = SyncController.BeatTimeLength;
        float timeBetweenClaims = BeatTime / claimsPerBeat;
        // Aligns claims to the next beat. With a 0.5 s beat, 8 claims per beat and 0.3 s left
        // before the beat, the interval is 0.0625 s and 4 claims fit. A 0.05 s delay first makes
        // the wait after the fourth claim end on the beat.
        int stepClaims = (int)(timeBeforeBeat / timeBetweenClaims);
        float timeForDelay =
            timeBeforeBeat - stepClaims * timeBetweenClaims;

        yield return YieldUtils.Seconds(timeForDelay);

        while (stepClaims > 0 && m_ClaimedObjects < m_ClaimableObjects.Count) {
            Claim(1);
            --stepClaims;
            yield return YieldUtils.Seconds(timeBetweenClaims);
        }

        // After that, each beat picks a new rate and claims up to that many, until every gathered
        // object is counted as claimed.
        while (m_ClaimedObjects < m_ClaimableObjects.Count) {
            claimsPerBeat = GetRandomClaimsPerBeat();
            timeBetweenClaims = BeatTime / claimsPerBeat;
            stepClaims = claimsPerBeat;
            while (stepClaims > 0 && m_ClaimedObjects < m_ClaimableObjects.Count) {
                Claim(1);
                --stepClaims;
                yield return YieldUtils.Seconds(timeBetweenClaims);
            }
        }
    }
}
