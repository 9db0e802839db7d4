/*
 * A box-shaped region that attracts bubbles, arranged as a tree that follows the transform
 * hierarchy. Each attractor tracks its own box volume and the bubble volume reported back to it,
 * and from these a fullness ratio. UpdateVolume resets the force target to the attractor itself.
 * UpdateParentVolumes and UpdateChildVolumes then accumulate volumes up and down the tree and may
 * move the target to a less full neighbour. PrePhysicsUpdate snapshots all of this into
 * AttractorThreadData, linking snapshots through BubbleManager.GetThreadData, and
 * PostPhysicsUpdate reads back the owned count and bubble volume.
 */
using UnityEngine;
using Discord;

public class BubbleAttractor : MonoBehaviour
{
    public Vector3 	m_Gravity=VectorUtils.zero3;
    public float 	m_ForceConstant=10;
    public float	m_DistanceLimit=0.2f;
    public float 	m_DistanceMaxLimit=1000;
    private float m_Volume;
    private Vector3 m_Size;
    public int m_Genus;

	/// <summary>
	/// Tree links cached per attractor; the parent and per-child volumes are running sums filled in
	/// by UpdateParentVolumes and UpdateChildVolumes.
	/// </summary>
	BubbleAttractor 	m_Parent;
    float 				m_ParentVolume;
	float 				m_ParentBubbleVolume;
	BubbleAttractor[] 	m_Children;
	float[] 			m_ChildVolume;
    float[] 			m_ChildBubbleVolume;

    int 				m_HierarchyIndex;

	BubbleAttractor	m_ForceTarget;
	float 			m_ForceTargetFullness;

	float			m_Fullness;
    int             m_BubbleCount;
    /// <summary>
    /// Starts at the same small floor that PostPhysicsUpdate enforces.
    /// </summary>
    float           m_BubbleVolume = 0.001f;

    AttractorSet	m_AttractorSet;
    Scaler m_Scaler;
    NodeAnimator m_Animator;
    Avatar m_Avatar;

	/// <summary>
	/// The hierarchy links are built first, then the size comes from a BoxCollider, or a unit cube
	/// if there is none, and is turned into volume and fullness.
	/// </summary>
	void OnEnable()
	{
        if(BootLoader.Booted)
        {
            BubbleManager.AddAttractor(this);
            
            UpdateHierarchy();
            
            BoxCollider collider = GetComponent<BoxCollider>();
            if (collider != null)
            {
                m_Size = collider.size;
            }
            else
            {
                m_Size = new Vector3(1,1,1);
            }
            
            UpdateVolume();
            
            m_AttractorSet = GetComponentInParent<AttractorSet>();
            m_Scaler = GetComponent<Scaler>();
            m_Animator = GetComponent<NodeAnimator>();
            m_Avatar = GetComponentInParent<Avatar>();
        }
	}
	
    /// <summary>
    /// Assumes the transform has a parent. The child arrays get one slot per transform child, with
    /// null where a child has no BubbleAttractor, so indices match child order.
    /// </summary>
    public void UpdateHierarchy()
	{
		m_Parent = transform.parent.GetComponent<BubbleAttractor>();
		
		m_Children = new BubbleAttractor[transform.childCount];
        m_ChildVolume = new float[transform.childCount];
        m_ChildBubbleVolume = new float[transform.childCount];
		for( int i=0; i<transform.childCount; i++ )
		{
			m_Children[i] = transform.GetChild(i).GetComponent<BubbleAttractor>();
		}
	}
	
	/// <summary>
	/// Asks the parent to rebuild its child arrays from its current transform children.
	/// </summary>
	void OnDisable()
	{
		BubbleManager.RemoveAttractor( this );
		if(m_Parent)
		{
			m_Parent.UpdateHierarchy();
		}
	}
    
    public void RemoveCallback(){}
    public void AddCallback(){}
    
    public float Volume()
	{
		return m_Volume;
	}

	public float ParentVolume()
	{
		return m_ParentVolume;
	}

	/// <summary>
	/// The box volume of every attractor below this one, recursing to the leaves.
	/// </summary>
	public float ChildVolume()
	{
		float childVolume = 0;
		foreach (BubbleAttractor child in m_Children)
		{
			if (child != null)
			{
				// Each child adds its own box plus its whole subtree; a child with a box of 2 and
				// one grandchild of 1 contributes 3.
				childVolume += child.Volume() + child.ChildVolume();
			}
		}
		return childVolume;
	}

	public float ChildVolume( int i )
	{
		return m_ChildVolume[i];
	}

	public BubbleAttractor ForceTarget()
	{
		return m_ForceTarget;
	}

	public float Fullness()
	{
		return m_Fullness;
	}

	public float ForceTargetFullness()
	{
		return m_ForceTargetFullness;
	}

    public float BubbleVolume()
    {
        return m_BubbleVolume;
    }
    
	public float ParentBubbleVolume()
	{
		return m_ParentBubbleVolume;
	}

    public int BubbleCount()
    {
        return m_BubbleCount;
    }
    
	/// <summary>
	/// Same recursion as ChildVolume, but it sums reported bubble volume instead of box volume.
	/// </summary>
	public float ChildBubbleVolume()
	{
		float childVolume = 0;
		foreach (BubbleAttractor child in m_Children)
		{
			if (child != null)
			{
				childVolume += child.BubbleVolume() + child.ChildBubbleVolume();
            }
		}
		return childVolume;
	}

	public float ChildBubbleVolume( int i )
	{
		return m_ChildBubbleVolume[i];
	}

    /// <summary>
    /// Runs on the main thread; the parent, child and force target references become their
    /// snapshots through BubbleManager.GetThreadData.
    /// </summary>
    public void PrePhysicsUpdate( AttractorThreadData data )
    {
        data.m_CachedTransform = MathUtils.LocalToWorldNormalised(transform);
        data.m_CachedSize = Vector3.Scale(m_Size, transform.lossyScale);
        data.m_CachedScale = 1;
        data.m_CachedOwnershipDistance = 1;
        // Ownership distance and scale default to 1 when the AttractorSet or Scaler is missing.
        if (m_AttractorSet != null)
        {
            data.m_CachedOwnershipDistance = m_AttractorSet.GetCurrentOwnershipDistance();
        }
        if (m_Scaler != null)
        {
            data.m_CachedScale = m_Scaler.GetScale();
        }
        // An animator's frame info takes priority over an avatar's; with neither, the frame info
        // is cleared.
        if(m_Animator)
        {
            m_Animator.CopyFrameInfo(ref data.m_FrameInfo);
        }
        else if (m_Avatar)
        {
            m_Avatar.GetMovingFrameInfo(ref data.m_FrameInfo);
        }
        else
        {
            data.m_FrameInfo.Clear();
        }
        
        data.m_Parent = BubbleManager.GetThreadData(m_Parent);
		data.m_ParentVolume = m_ParentVolume;
        data.m_ParentBubbleVolume = m_ParentBubbleVolume;

        int numChildren = m_Children.Length;
        // Arrays are only reallocated when the child count changes, so steady frames reuse them.
        if (data.m_Children == null || data.m_Children.Length != numChildren)
        {
            data.m_Children = new AttractorThreadData[numChildren];
        }
        if (data.m_ChildVolume == null || data.m_ChildVolume.Length != numChildren)
        {
            data.m_ChildVolume = new float[numChildren];
        }
        if (data.m_ChildBubbleVolume == null || data.m_ChildBubbleVolume.Length != numChildren)
        {
            data.m_ChildBubbleVolume = new float[numChildren];
        }
        for(int i=0; i<numChildren; i++)
        {
            data.m_Children[i] = BubbleManager.GetThreadData(m_Children[i]);
            data.m_ChildVolume[i] = m_ChildVolume[i];
            data.m_ChildBubbleVolume[i] = m_ChildBubbleVolume[i];
        }

        data.m_ForceTarget = BubbleManager.GetThreadData(m_ForceTarget);
		data.m_ForceTargetFullness = m_ForceTargetFullness;

        data.m_Fullness = m_Fullness;
        data.m_Gravity = m_Gravity;
        data.m_ForceConstant = m_ForceConstant;
        data.m_DistanceLimit = m_DistanceLimit;
        data.m_DistanceMaxLimit = m_DistanceMaxLimit;
        data.m_Genus = m_Genus;

        // These accumulators start at zero so this step's owned bubbles can be summed into them.
        data.m_BubbleVolume = 0;
        data.m_OwnedCount = 0;
    }
    
    public void PostPhysicsUpdate( AttractorThreadData data )
    {
            m_BubbleCount = data.m_OwnedCount;
            // Floored at 0.001 so an empty attractor still keeps a positive bubble volume.
            m_BubbleVolume = Mathf.Max(data.m_BubbleVolume, 0.001f);
    }

	/// <summary>
	/// Example: a 2×1×1 box at unit scale gives volume 2, and a bubble volume of 0.5 makes fullness
	/// 0.25. The force target is reset to this attractor, so this must run before
	/// UpdateParentVolumes and UpdateChildVolumes, which can only move it to a less full neighbour.
	/// </summary>
	public void UpdateVolume()
	{
        Vector3 size = Vector3.Scale(m_Size, transform.lossyScale);
        m_Volume = size.x * size.y * size.z;

        m_Fullness = m_BubbleVolume / m_Volume;
		m_ForceTargetFullness=m_Fullness;
		m_ForceTarget=this;
	}
	
    /// <summary>
    /// Totals cover every ancestor by adding the parent's own value to the parent's stored total,
    /// so parents must be updated before their children for the sums to be current; a root gets
    /// zero.
    /// </summary>
    public void UpdateParentVolumes()
	{
		if(m_Parent==null)
		{
            m_ParentVolume = 0;
            m_ParentBubbleVolume = 0;
        }
        else
        {
			m_ParentVolume = (m_Parent.Volume() + m_Parent.ParentVolume());
			m_ParentBubbleVolume = (m_Parent.BubbleVolume() + m_Parent.ParentBubbleVolume());
        }
        UpdateForceTarget(m_Parent);
    }
    
    /// <summary>
    /// A null slot records zero; otherwise the child's box and subtree totals are stored, and each
    /// child is offered as force target.
    /// </summary>
    public void UpdateChildVolumes()
	{
        for(int i=0; i < m_Children.Length; i++)
		{
			BubbleAttractor child=m_Children[i];
			if(child==null)
			{
                m_ChildVolume[i] = 0;
                m_ChildBubbleVolume[i] = 0;
            }
            else
            {
				m_ChildVolume[i] = (child.Volume() + child.ChildVolume());
				m_ChildBubbleVolume[i] = (child.BubbleVolume() + child.ChildBubbleVolume());
            }
            UpdateForceTarget(child);
		}
	}

	/// <summary>
	/// Switches only on strictly lower fullness, so ties keep the current target; the comparison
	/// uses the neighbour's own best fullness but stores the neighbour itself.
	/// </summary>
	void UpdateForceTarget( BubbleAttractor att )
	{
		if( att != null)
		{
			if(att.ForceTargetFullness()<m_ForceTargetFullness)
			{
				m_ForceTargetFullness=att.ForceTargetFullness();
				m_ForceTarget=att;
			}
		}
	}

    /// <summary>
    /// Numbers the subtree depth-first in pre-order and returns the next unused index: starting
    /// from 0, a root with two leaf children gets 0, the children get 1 and 2, and 3 is returned.
    /// </summary>
    public int NumberChildren(int startVal)
    {
        m_HierarchyIndex = startVal;
        int val = startVal + 1;
        foreach (Transform c in transform)
        {
            BubbleAttractor child = c.GetComponent<BubbleAttractor>();
            if (child != null)
            {
                val = child.NumberChildren(val);
            }
        }
        
        return val;
    }

    public bool IsRootAttractor()
    {
		return m_Parent == null;
    }

    public int HierarchyIndex()
    {
        return m_HierarchyIndex;
    }
}
