/*
 * Steps through a set of bone objects one at a time, each of which must carry a BoxCollider and a
 * BubbleAttractor. Start puts each bone it lists into an inactive state: collider disabled, not a
 * trigger, and attraction force 0. UpdateSkelton then reads boneCount and, for counts 12 down to
 * 1, activates exactly one bone as an enabled trigger with force 40, while switching off the bone
 * activated at the next higher count. The handoff only works if boneCount drops by one between
 * calls, because each branch clears just its immediate predecessor.
 */
using Discord;

using UnityEngine;

public class SkeletonControl : MonoBehaviour {


	/// <summary>
	/// Bone references assigned in the Inspector; a missing one, or one without a BoxCollider or
	/// BubbleAttractor, makes Start or UpdateSkelton throw a NullReferenceException on
	/// GetComponent's null result.
	/// </summary>
	public GameObject m_Head; 
	public GameObject m_Chest; 
	public GameObject m_Body; 
	public GameObject m_LeftHip; 
	public GameObject m_LeftThigh; 
	public GameObject m_LeftFoot; 
	public GameObject m_RigthHip; 
	public GameObject m_RightThigh; 
	public GameObject m_RightFoot; 
	public GameObject m_RightArm; 
	public GameObject m_RightHand;
	public GameObject m_LeftArm; 
	public GameObject m_LeftHand;

	/// <summary>
	/// Step counter read by UpdateSkelton; Start resets it to 0, a value for which UpdateSkelton
	/// changes nothing.
	/// </summary>
	public int boneCount;

	void Start()
	{
		boneCount = 0;
		// A disabled collider takes no part in physics, so no bone reacts to contact before the
		// sequence reaches it.
		m_Chest.GetComponent<BoxCollider>().enabled = false;
		m_Body.GetComponent<BoxCollider>().enabled = false;
		m_LeftHip.GetComponent<BoxCollider>().enabled = false;
		m_LeftThigh.GetComponent<BoxCollider>().enabled = false;
		m_LeftFoot.GetComponent<BoxCollider>().enabled = false;
		m_RigthHip.GetComponent<BoxCollider>().enabled = false;
		m_RightThigh.GetComponent<BoxCollider>().enabled = false;
		m_Head.GetComponent<BoxCollider>().enabled = false;
		m_RightArm.GetComponent<BoxCollider>().enabled = false;
		m_RightHand.GetComponent<BoxCollider>().enabled = false;
		m_LeftArm.GetComponent<BoxCollider>().enabled = false;
		m_LeftHand.GetComponent<BoxCollider>().enabled = false;


		// Trigger mode is cleared as well, so a bone only becomes a trigger when UpdateSkelton
		// activates it.
		m_Chest.GetComponent<BoxCollider>().isTrigger = false;
		m_Body.GetComponent<BoxCollider>().isTrigger = false;
		m_LeftHip.GetComponent<BoxCollider>().isTrigger = false;
		m_LeftThigh.GetComponent<BoxCollider>().isTrigger = false;
		m_LeftFoot.GetComponent<BoxCollider>().isTrigger = false;
		m_RigthHip.GetComponent<BoxCollider>().isTrigger = false;
		m_RightThigh.GetComponent<BoxCollider>().isTrigger = false;
		m_Head.GetComponent<BoxCollider>().isTrigger = false;
		m_RightArm.GetComponent<BoxCollider>().isTrigger = false;
		m_RightHand.GetComponent<BoxCollider>().isTrigger = false;
		m_LeftArm.GetComponent<BoxCollider>().isTrigger = false;
		m_LeftHand.GetComponent<BoxCollider>().isTrigger = false;

		// A force constant of 0 is the inactive value; UpdateSkelton uses 40 for the active bone.
		m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_RightThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
	}
	
	/// <summary>
	/// Each branch tests an exact count, so 0, negative values or values above 12 leave every bone
	/// as it is. Order from 12 down to 1: head, right hand, left hand, right arm, left arm, chest,
	/// body, left foot, left thigh, left hip, right hip, right thigh.
	/// </summary>
	public void UpdateSkelton()
	{	
		// At 12 only the head is activated and nothing is switched off, since 12 is the top of the
		// sequence.
		if(boneCount == 12)
		{
			
			// Activation always sets three things together: collider on, trigger mode on, force
			// 40; deactivation reverses all three.
			m_Head.GetComponent<BoxCollider>().enabled = true;
			m_Head.GetComponent<BoxCollider>().isTrigger = true;
			m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = 40;
			
		}
		if(boneCount == 11)
		{
			m_RightHand.GetComponent<BoxCollider>().enabled = true;
			m_RightHand.GetComponent<BoxCollider>().isTrigger = true;
			m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = 40;
			
			// Undoes the head activated at count 12. If the count skipped from 12 straight to 10,
			// this branch would never run and the head would stay active alongside the left hand.
			m_Head.GetComponent<BoxCollider>().enabled = false;
			m_Head.GetComponent<BoxCollider>().isTrigger = false;
			m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
			
		}
		if(boneCount == 10)
		{
			m_LeftHand.GetComponent<BoxCollider>().enabled = true;
			m_LeftHand.GetComponent<BoxCollider>().isTrigger = true;
			m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = 40;
			
			m_RightHand.GetComponent<BoxCollider>().enabled = false;
			m_RightHand.GetComponent<BoxCollider>().isTrigger = false;
			m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
			
		}
		if(boneCount == 9)
		{
			m_RightArm.GetComponent<BoxCollider>().enabled = true;
			m_RightArm.GetComponent<BoxCollider>().isTrigger = true;
			m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_LeftHand.GetComponent<BoxCollider>().enabled = false;
			m_LeftHand.GetComponent<BoxCollider>().isTrigger = false;
			m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
			
		}
		if(boneCount == 8)
		{
			m_LeftArm.GetComponent<BoxCollider>().enabled = true;
			m_LeftArm.GetComponent<BoxCollider>().isTrigger = true;
			m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = 40;
		
			m_RightArm.GetComponent<BoxCollider>().enabled = false;
			m_RightArm.GetComponent<BoxCollider>().isTrigger = false;
			m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}

		if(boneCount == 7)
		{
			m_Chest.GetComponent<BoxCollider>().enabled = true;
			m_Chest.GetComponent<BoxCollider>().isTrigger = true;
			m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_LeftArm.GetComponent<BoxCollider>().enabled = false;
			m_LeftArm.GetComponent<BoxCollider>().isTrigger = false;
			m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		if(boneCount == 6)
		{
			m_Body.GetComponent<BoxCollider>().enabled = true;
			m_Body.GetComponent<BoxCollider>().isTrigger = true;
			m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_Chest.GetComponent<BoxCollider>().enabled = false;
			m_Chest.GetComponent<BoxCollider>().isTrigger = false;
			m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		if(boneCount == 5)
		{
			m_LeftFoot.GetComponent<BoxCollider>().enabled = true;
			m_LeftFoot.GetComponent<BoxCollider>().isTrigger = true;
			m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_Body.GetComponent<BoxCollider>().enabled = false;
			m_Body.GetComponent<BoxCollider>().isTrigger = false;
			m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		if(boneCount == 4)
		{
			m_LeftThigh.GetComponent<BoxCollider>().enabled = true;
			m_LeftThigh.GetComponent<BoxCollider>().isTrigger = true;
			m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_LeftFoot.GetComponent<BoxCollider>().enabled = false;
			m_LeftFoot.GetComponent<BoxCollider>().isTrigger = false;
			m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		if(boneCount == 3)
		{
			m_LeftHip.GetComponent<BoxCollider>().enabled = true;
			m_LeftHip.GetComponent<BoxCollider>().isTrigger = true;
			m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_LeftThigh.GetComponent<BoxCollider>().enabled = false;
			m_LeftThigh.GetComponent<BoxCollider>().isTrigger = false;
			m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		if(boneCount == 2)
		{
			m_RigthHip.GetComponent<BoxCollider>().enabled = true;
			m_RigthHip.GetComponent<BoxCollider>().isTrigger = true;
			m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_LeftHip.GetComponent<BoxCollider>().enabled = false;
			m_LeftHip.GetComponent<BoxCollider>().isTrigger = false;
			m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
		// Last step: the right thigh becomes active and stays so, because no branch deactivates it
		// and count 0 does nothing.
		if(boneCount == 1)
		{
			m_RightThigh.GetComponent<BoxCollider>().enabled = true;
			m_RightThigh.GetComponent<BoxCollider>().isTrigger = true;
			m_RightThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 40;

			m_RigthHip.GetComponent<BoxCollider>().enabled = false;
			m_RigthHip.GetComponent<BoxCollider>().isTrigger = false;
			m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0;
		}
	}
}
