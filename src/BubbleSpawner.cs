/*
 * Spawns pooled bubble prefabs on a timer, capped by how many of its bubbles are counted as alive.
 * Update adds frame time and calls Spawn each time the delay is passed. Spawn asks CanSpawnBubble,
 * which checks the count against m_MaxSpawnCount and then asks each enabled modifier component on
 * the same object. The count goes up on each spawn and down only when BubbleDestroyed is called,
 * so room under the cap comes back as bubbles report in.
 */
using System;
using Discord;
using UnityEngine;

public class BubbleSpawner : MonoBehaviour
{
    public float        m_SpawnDelay = 1.0f;
    float               m_SpawnTimer;

    public GameObject   m_BubblePrefab;
    /// <summary>
    /// Half-extents of a random offset box: each axis gets a value in [-v, v], so (1, 0, 0.5)
    /// spreads bubbles ±1 on x and ±0.5 on z.
    /// </summary>
    public Vector3      m_SpawnVolume = VectorUtils.zero3;  

    public float        m_DropDeadlineTime;

    public int          m_MaxSpawnCount = 1;

    public float        m_InitialVelocityScale = 2.0f;

    public Vector3      m_InitialVelocity = VectorUtils.zero3;
    public bool         m_TransformVelocity;

    public bool         m_ContinuousSpawn = true;

    public bool         m_ApplySpawnerScale;

    /// <summary>
    /// Raised by Spawn and lowered by BubbleDestroyed; this is the value checked against
    /// m_MaxSpawnCount.
    /// </summary>
    int                 m_NumberSpawned;

    BaseBubbleSpawnModifier[]  m_Modifiers;

    public BubbleSpawnerDelegate  onLimitReached;
    public BubbleSpawnerDelegate  onBubbleSpawned;
    public BubbleSpawnerDelegate  onBubbleDestroyed;

    public     int    CurrentSpawnCount { get{ return m_NumberSpawned; } }

    void Start()
    {
        GatherModifiers();
    }

    void GatherModifiers()
    {
        // Filled lazily because OnEnable can run before Start, and both need the array.
        if (m_Modifiers == null)
            m_Modifiers = GetComponents<BaseBubbleSpawnModifier>();
    }

    void OnEnable()
    {
        if (BootLoader.Booted)
        {
            GatherModifiers();
            int len = m_Modifiers.Length;
            for (int i =0; i < len; ++i)
            {
                m_Modifiers[i].OnSpawnerEnabled(this);
            }
        }
    }

    void OnDisable()
    {
        if (BootLoader.Booted)
        {
            GatherModifiers();
            int len = m_Modifiers.Length;
            for (int i = 0; i < len; ++i)
            {
                m_Modifiers[i].OnSpawnerDisabled(this);
            }
        }
    }

    bool CanSpawnBubble()
    {
        if (m_Modifiers == null)
            m_Modifiers = GetComponents<BaseBubbleSpawnModifier>();

        // Modifiers are asked only while under the cap, and any enabled modifier that refuses
        // blocks the spawn.
        bool canSpawn = m_NumberSpawned < m_MaxSpawnCount;

        if (canSpawn)
        {
            int len = m_Modifiers.Length;           
            for (int i = 0; i < len; ++i)
            {
                if (m_Modifiers[i].enabled && !m_Modifiers[i].CanSpawnBubble(this))
                    return false;
            }
        }

        return canSpawn;
    }

    public void Spawn(bool force=false)
    {
        // A forced spawn skips both the cap and the modifiers, so the count can go past
        // m_MaxSpawnCount.
        if (force || CanSpawnBubble())
        {
            m_NumberSpawned++;

            GameObject go = ObjectPoolManager.Pop(m_BubblePrefab, transform.position, transform.rotation);

            Bubble bubble = go.GetComponent<Bubble>();
            bubble.RandomiseVelocity(m_InitialVelocityScale);

            // Multiplies the bubble's own x scale by the spawner's world x scale; for example, 0.5
            // × 2 gives 1.
            if (m_ApplySpawnerScale)
                bubble.UpdateScale(bubble.transform.localScale.x* transform.lossyScale.x);

          
            // Added on top of the random velocity. When m_TransformVelocity is set, it is rotated
            // into the spawner's facing.
            Vector3 rotatedVelocity = (m_TransformVelocity) ? transform.TransformDirection(m_InitialVelocity) : m_InitialVelocity;
            bubble.AddVelocity(rotatedVelocity);
            bubble.m_SpawnedBy = this;
            // Stored as an absolute game time, not a duration.
            bubble.m_DropDeadline = Time.time + m_DropDeadlineTime;

            Vector3 pos = transform.position;
            pos += new Vector3(
                UnityEngine.Random.Range(-1.0f, 1.0f)*m_SpawnVolume[0],
                UnityEngine.Random.Range(-1.0f, 1.0f)*m_SpawnVolume[1],
                UnityEngine.Random.Range(-1.0f, 1.0f)*m_SpawnVolume[2]);

            bubble.transform.position = pos;

            // Lifetime is the cap times the delay; for example, 5 × 1 s gives 5 s, about one full
            // cycle of the spawner.
            if (m_ContinuousSpawn)
                bubble.KillIn(m_MaxSpawnCount * m_SpawnDelay);

            if (onBubbleSpawned != null)
                onBubbleSpawned(this);

            // Equality means the callback fires only on the spawn that reaches the cap, not on
            // forced spawns past it.
            if (m_NumberSpawned == m_MaxSpawnCount)
            {
                if (onLimitReached != null)
                    onLimitReached(this);
            }            
        }
    }

    void Update()
    {
        m_SpawnTimer += Time.deltaTime;

        if (m_SpawnTimer > m_SpawnDelay)
        {
            // Reset to zero rather than reduced by the delay, so leftover time is dropped and
            // spawns drift a little later than exact multiples.
            m_SpawnTimer = 0.0f;

            Spawn();
        }

    }

    public void BubbleDestroyed()
    {
        m_NumberSpawned--;

        if (onBubbleDestroyed != null)
            onBubbleDestroyed(this);
    }
}
