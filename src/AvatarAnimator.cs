/*
 * Drives the avatar's Animator from its physics state each frame. Speed thresholds are scaled by
 * the eye's vertical scale. Ground speed becomes a walk-to-run blend ratio and a playback
 * multiplier, and air time builds while the avatar is not settled on the ground. Exiting, dropping
 * and slinking flags are sent only when they change. Awake resolves the avatar, the Animator and
 * the parameter hashes only after boot, yet Update uses them unconditionally.
 */
using UnityEngine;
using Discord;

public class AvatarAnimator : MonoBehaviour
{
	private Avatar     m_Avatar;
	private Animator   m_Animator;
	
	public float  m_WalkSpeed     = 2.0f;
	public float  m_RunSpeed      = 5.0f;
	public float  m_IdleSpeedTh   = 0.1f;
	public float  m_WalkSpeedTh   = 5.0f;
	public float  m_RunSpeedTh    = 10.0f;
	
	private float  m_AirTime = 0.0f;
	private bool   m_Exiting = false;
	private bool   m_Dropping = false;
	private bool   m_Slinking = false;
	
	private int  m_SpeedMultiplierHash = 0;
	private int  m_AirTimeHash         = 0;
	private int  m_ExitingHash         = 0;
	private int  m_RunRatioHash        = 0;
	private int  m_DroppingHash        = 0;
	private int  m_DroppingStartHash   = 0;
	private int  m_SlinkingHash        = 0;
	
	
	private void  Awake()
	{
		if (BootLoader.Booted)
		{
			m_Avatar = GetComponentInParent<Avatar>();
			m_Animator = GetComponent<Animator>();
			
			m_SpeedMultiplierHash = Animator.StringToHash("SpeedMultiplier");
			m_AirTimeHash         = Animator.StringToHash("AirTime");
			m_ExitingHash         = Animator.StringToHash("Exiting");
			m_RunRatioHash        = Animator.StringToHash("RunRatio");
			m_DroppingHash        = Animator.StringToHash("Dropping");
			m_DroppingStartHash   = Animator.StringToHash("DroppingStart");
			m_SlinkingHash        = Animator.StringToHash("Slinking");
		}
	}
	
	
	private void  Update()
	{
		float  scale             = m_Avatar.EyeScale.y;
		float  walkSpeed         = m_WalkSpeed * scale;
		float  runSpeed          = m_RunSpeed * scale;
		float  idleSpeedTh       = m_IdleSpeedTh * scale;
		float  walkSpeedTh       = m_WalkSpeedTh * scale;
		float  runSpeedTh        = m_RunSpeedTh * scale;
		
		
		// air time
		if (m_Avatar.State.Check(AvatarStateFlag.OnGround) && !m_Avatar.State.Check(AvatarStateFlag.Jumping | AvatarStateFlag.Attracting))
			m_AirTime = 0.0f;
		else
			m_AirTime += Time.deltaTime;
		
		m_Animator.SetFloat(m_AirTimeHash, m_AirTime);
		
		
		// calculate speed multiplier
		
		float  avatarSpeed = Mathf.Abs(m_Avatar.GroundSpeed);
		
		// The ratio runs from 0 at the walk threshold to 1 at the run threshold; at scale 1 with
		// the defaults 5 and 10, a ground speed of 7.5 gives 0.5.
		float  runRatio = Mathf.Clamp01((avatarSpeed - walkSpeedTh) / (runSpeedTh - walkSpeedTh));
		
		m_Animator.SetFloat(m_RunRatioHash, runRatio);
		
		if (avatarSpeed > idleSpeedTh)
		{
			float  anim_speed = Mathf.Lerp(walkSpeed, runSpeed, runRatio);
			// The multiplier plays the clip at a rate matching actual speed: at scale 1, speed 7.5
			// and ratio 0.5 blend walk 2 and run 5 to 3.5, giving 7.5 / 3.5 ≈ 2.14.
			float  multiplier = avatarSpeed / anim_speed;
			
			m_Animator.SetFloat(m_SpeedMultiplierHash, multiplier);
		}
		else
			m_Animator.SetFloat(m_SpeedMultiplierHash, 0.0f);
		
		
		
		bool  exit = m_Avatar.State.Check(AvatarStateFlag.Exiting | AvatarStateFlag.StartExit);
		// The cached flags start false, so a state that is already true on the first frame is sent
		// then.
		if (m_Exiting != exit)
		{
			m_Exiting = exit;
			m_Animator.SetBool(m_ExitingHash, exit);
		}
		
		bool  drop = m_Avatar.State.Check(AvatarStateFlag.Dropping);
		// The DroppingStart trigger fires only on the frame dropping turns on, not while it stays
		// on.
		if (m_Dropping != drop)
		{
			m_Dropping = drop;
			m_Animator.SetBool(m_DroppingHash, drop);
			
			if (drop)
				m_Animator.SetTrigger(m_DroppingStartHash);
		}
		
		bool  slink = m_Avatar.State.Check(AvatarStateFlag.Slinking);
		if (m_Slinking != slink)
		{
			m_Slinking = slink;
			m_Animator.SetBool(m_SlinkingHash, slink);
		}
	}
	
}
