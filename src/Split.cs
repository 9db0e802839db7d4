/*
 * A charge ability that, on release, launches the avatar upward and shrinks it over time.
 * EnableSplit sets the jump state and may push an extra attractor set. It applies an upward
 * velocity change proportional to the charge ratio and estimates the avatar's model-space size
 * from bubble and attractor volumes. While the split is active, FixedUpdate eases the scaler's
 * scale and the ownership distance toward their targets. After a five-step grace period, the split
 * ends on the first grounded step, which pops the attractor set and clears the jump state;
 * disabling the component also ends it.
 */
using Discord;
using UnityEngine;

public class Split : Charge
{
	public float  m_KickStrength          = 10.0f;
	public float  m_BubbleLossFraction    =  0.5f;
	public float  m_MinimumScale          =  0.1f;
	public float  m_DropMultiplier        =  0.01f;
	
	private bool  m_SplitActive;
	
	public GameObject  m_AttractorSet;
	
	public float  m_TargetOwnershipDistance;
	private float  m_TargetScale;
	
	private int  m_GroundCheckDelaySteps;
	
	
	private void  OnDisable()
	{
		base.OnDisable();
		
		if (m_SplitActive)
			DisableSplit();
	}
	
	
	public override void  UpdateAbility( bool triggered )
	{
		base.UpdateAbility(triggered);
	}
	
	
	protected override bool  ChargeRelease()
	{
		// The ratio is read before the base release runs, so the pre-release value is used; a
		// ratio of 0.6 with strength 10 gives an upward velocity change of 6.
		float  chargeRatio = ChargeRatio;
		
		bool  released = base.ChargeRelease();
		
		if (released)
		{
			EnableSplit(chargeRatio * m_KickStrength);
		}
		
		return  released;
	}
	
	
	private void  FixedUpdate()
	{
		if (!m_SplitActive)
			return;
		
		// Exponential easing per physics step: each step closes m_DropMultiplier of the gap, so
		// with 0.01 a scale of 2 heading for 1 becomes 1.99 after one step, and min is pinned to
		// max.
		m_Avatar.ActiveScaler.m_MaxScale += (m_TargetScale - m_Avatar.ActiveScaler.m_MaxScale) * m_DropMultiplier;
		m_Avatar.ActiveScaler.m_MinScale = m_Avatar.ActiveScaler.m_MaxScale;
		
		m_Avatar.ActiveAttractors.m_OwnershipDistance += (m_TargetOwnershipDistance - m_Avatar.ActiveAttractors.m_OwnershipDistance) * m_DropMultiplier;
		
		// Skipping ground checks for five steps lets the kick lift the avatar off the ground
		// first; the easing above still runs during those steps.
		if (m_GroundCheckDelaySteps > 0)
		{
			m_GroundCheckDelaySteps--;
			return;
		}
		
		if (m_Avatar.State.Check(AvatarStateFlag.OnGround))
			DisableSplit(); 
	}
	
	
	private void  EnableSplit( float  strength )
	{
		float  avatarVolume = m_Avatar.ActiveAttractors.CurrentBubbleVolume();
		
		m_SplitActive = true;
		
		m_Avatar.State.Enable(AvatarStateFlag.Jumping);
        if (m_AttractorSet != null)
        {
            TransformDefinition transformDefinition = this.GetComponent<TransformDefinition>();
            if (transformDefinition != null)
            {
                transformDefinition.PushAttractorSet(this.m_AttractorSet);
            }
        }
        
        m_Avatar.Body.AddForce(VectorUtils.up3 * strength, ForceMode.VelocityChange);
		m_GroundCheckDelaySteps = 5;
		
		// estimated total volume of the bubbles in model-space
		
		float  preAttractorVolume = m_Avatar.ActiveAttractors.CurrentAttractorVolume();
		float  shadowScale = 1.0f;
		// obtain the lossyScale from the shadow scaler as this is generally
		// what maps model-space into world scale, rather than using the avatar
		shadowScale = m_Avatar.ActiveScaler.transform.lossyScale[0];
		
		// Dividing attractor volume by the scale cubed converts it to model space: bubble volume 8
		// and attractor volume 8 at shadow scale 2 give 8 / (8 / 8) = 8.
		float  preSplitModelVolume = (avatarVolume) / (preAttractorVolume / (shadowScale * shadowScale * shadowScale));
		
		preSplitModelVolume = Mathf.Max(m_MinimumScale, preSplitModelVolume);
		
		// set the target scale that the avatar should grow or shrink to following the split, ensuring
		// it is positive
		
		m_TargetScale = preSplitModelVolume * (1.0f - Mathf.Clamp01(m_BubbleLossFraction));
		// A pre-split size of 8 with loss fraction 0.5 targets 4; a fraction of 1 or more gives 0,
		// which this line lifts to m_MinimumScale.
		m_TargetScale = Mathf.Max(m_MinimumScale, m_TargetScale);
		
		m_Avatar.ActiveScaler.m_MaxScale = preSplitModelVolume;
		m_Avatar.ActiveScaler.m_MinScale = Mathf.Min(m_Avatar.ActiveScaler.m_MinScale, m_TargetScale * 0.9f);
		m_Avatar.ActiveScaler.m_MinScale = preSplitModelVolume;
	}
	
	
	private void  DisableSplit()
	{
		m_Avatar.State.Disable(AvatarStateFlag.Jumping);
        TransformDefinition transformDefinition = this.GetComponent<TransformDefinition>();
        if (transformDefinition != null)
        {
            transformDefinition.PopAttractorSet(this.m_AttractorSet);
        }
		
		m_SplitActive = false;
	}
}
