/*
 * Plain data snapshot of one attractor, filled on the main thread by
 * BubbleAttractor.PrePhysicsUpdate so that code working on it needs no Unity objects; parent,
 * children and force target point at other snapshots rather than at components.
 */
using UnityEngine;

public class AttractorThreadData
{
    public Matrix4x4 m_CachedTransform;
    public Vector3 m_CachedSize;
    public float m_CachedScale;
    public float m_CachedOwnershipDistance;
    public MovingFrameInfo m_FrameInfo = new MovingFrameInfo();

    public AttractorThreadData m_Parent;
	public float m_ParentVolume;
    public float m_ParentBubbleVolume;

    public AttractorThreadData[] m_Children;
    public float[] m_ChildVolume;
    public float[] m_ChildBubbleVolume;

    public AttractorThreadData m_ForceTarget;
	public float m_ForceTargetFullness;

	public float m_Fullness;
	public int m_OwnedCount;
	public float m_BubbleVolume;

	public Vector3 m_Gravity;
	public float m_ForceConstant;

	public float m_DistanceLimit;
	public float m_DistanceMaxLimit;

    public int m_Genus;
}
