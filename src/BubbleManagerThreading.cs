/*
 * Support types for the bubble simulation. The instance classes pair a component with its snapshot
 * and take that snapshot at construction. Explosion and pulse records carry event parameters.
 * BroadphaseData owns a growable broadphase and a reusable pool of overlap pairs, and
 * ThreadSafeRNG gives each thread its own random sequence.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BubbleInstance
{
    public Bubble m_Bubble;
    public BubbleThreadData m_ThreadData;

    public BubbleInstance(Bubble bub, BubbleThreadData bubTD)
    {
        m_Bubble = bub;
        m_ThreadData = bubTD;
        // The snapshot reads Unity transforms immediately, so this must be constructed on the main
        // thread.
        m_Bubble.PrePhysicsUpdate(m_ThreadData);
    }
}

public class AttractorInstance
{
    public BubbleAttractor m_Attractor;
    public AttractorThreadData m_ThreadData;

    public AttractorInstance(BubbleAttractor att, AttractorThreadData attTD)
    {
        m_Attractor = att;
        m_ThreadData = attTD;
        m_Attractor.PrePhysicsUpdate(m_ThreadData);
    }
}

public class ExplosionInstance
{
    public Vector3 m_Position;
    public float m_Strength;

    public ExplosionInstance(Vector3 position, float strength)
    {
        m_Position = position;
        m_Strength = strength;
    }
}

public class PulseInstance
{
    public Vector3 m_Position;
    public float m_Speed;
    public float m_Strength;
    public float m_Range;
    public float m_Distance;
    public float m_RandomRange;
    public float m_Timestep;
    public int m_ID;

    /// <summary>
    /// A shared counter that gives each new pulse a distinct, increasing ID.
    /// </summary>
    private static int m_NextID = 0;

    public PulseInstance(Vector3 position, float speed, float strength, float range)
    {
        m_Position = position;
        m_Speed = speed;
        m_Strength = strength;
        m_Range = range;
        m_Distance = 0;
        m_RandomRange = 0.5f;
        // The timestep is captured once, when the pulse is created.
        m_Timestep = Time.fixedDeltaTime;
        m_ID = m_NextID++;
    }
}

public class BroadphaseData
{
    /// <summary>
    /// -1 means nothing has been allocated yet, so the first Resize always allocates.
    /// </summary>
    private int m_CurrentSize = -1;
    private int m_NextPoolElement = 0;
    public SingleAxisBroadphase m_Broadphase;
    public List<SingleAxisBroadphase.BPpair> m_Overlaps = new List<SingleAxisBroadphase.BPpair>();
    public List<SingleAxisBroadphase.BPpair> m_OverlapPool = new List<SingleAxisBroadphase.BPpair>();
    public Vector3[,] m_CollisionImpulses;

    public BroadphaseData(int maxSize)
    {
        Resize(maxSize);
        AddOverlapPairsToPool(maxSize);
    }

    public void Clear(int maxSize)
    {
        m_Broadphase.Clear();
        m_Overlaps.Clear();
        m_NextPoolElement = 0;
        Resize(maxSize);
    }

    /// <summary>
    /// Only grows, to a power of two at least double the old size: a first call with 100 goes 2, 4,
    /// up to 128, and a later 200 gives 256. Growing replaces the broadphase and the impulse array,
    /// which drops their contents; the impulse array has one row per thread.
    /// </summary>
    public void Resize(int maxSize)
    {
        if (maxSize > m_CurrentSize)
        {
            int size = Math.Max(m_CurrentSize, 1) * 2;
            while (size < maxSize)
            {
                size *= 2;
            }
            m_Broadphase = new SingleAxisBroadphase(size);

            // make impulses big enough for everyone.
            m_CollisionImpulses = new Vector3[ThreadManager.s_NumThreads, size];

            m_CurrentSize = size;
        }
    }

    /// <summary>
    /// Hands out pooled pairs in order and doubles the pool when it runs out; Clear rewinds the
    /// index so the same pair objects are reused on the next step.
    /// </summary>
    public SingleAxisBroadphase.BPpair GetPair()
    {
        while (m_NextPoolElement >= m_OverlapPool.Count)
        {
            AddOverlapPairsToPool(m_OverlapPool.Count);
        }
        return m_OverlapPool[m_NextPoolElement++];
    }

    private void AddOverlapPairsToPool(int num)
    {
        m_OverlapPool.Capacity = m_OverlapPool.Count + num;
        for (int i = 0; i < num; i++)
        {
            m_OverlapPool.Add(new SingleAxisBroadphase.BPpair());
        }
    }
}

public class ThreadSafeRNG
{
    /// <summary>
    /// ThreadStatic gives each thread its own generator state, so no locking is needed.
    /// </summary>
    [ThreadStatic]
    private static uint x;

    public ThreadSafeRNG()
    {
    }

    // Called by any threads using the rnd method.
    public static float Value(float max, float min)
    {
        // Hand-rolled linear congruential generator, kept per thread for speed.
        x = x * 1664525u + 1013904223u;
        // Note that the argument order is max then min; the state divided by 2^32 is scaled into
        // the span from min towards max.
        float result = (float)x / ((float)uint.MaxValue + 1.0f) * (max - min) + min;
        return result;
    }
}
