/*
 * Drives a child NodeAnimator's cycle time from the avatar's ground speed each frame. Update turns
 * speed into cycles per second, taking m_AnimationSpeed times the scaler's scale as the distance
 * per cycle. Without beat sync it advances a free-running time and blends toward
 * m_AirAnimationTime after long airtime. With m_AnimateOnBeat it snaps the rate to 1, 2, 4, 8 or
 * 16 loops per bar and derives the time from bar progress in UpdateLoopsPerBar. Both paths share
 * m_AnimationTime and m_SmoothedFixedBlend across frames, and ApplyAnimationTime hands the result
 * to the animator with the avatar's moving frame.
 */
using Discord;
using UnityEngine;

public class SpeedAnimator : MusicSyncMonoBehaviour
{
	public float m_AnimationSpeed = 4f;

	public float m_MaxLoopsSwitchDistance = 0.1f;

	public bool m_AnimateOnBeat;

	public float m_StoppedAnimationTime;

	public float m_StoppedBlendRate = 5f;

	public float m_AirAnimationTime;

	public float m_AirBlendRate = 5f;

	public float m_MinAirTimeToFixed = 1f;

	public float m_AirTimeToStopAnimating = 0.2f;

	protected float m_AnimationTime;

	protected Avatar m_Avatar;

	private SmoothFloat m_SmoothedFixedBlend = new SmoothFloat();

	private float m_AirTime;

	private int m_LoopsPerBar;

	private MovingFrameInfo m_ParentFrame = new MovingFrameInfo();

	protected NodeAnimator m_RootAnimator;

	private void Start()
	{
		this.m_RootAnimator = base.GetComponentInChildren<NodeAnimator>();
		this.m_Avatar = base.GetComponentInParent<Avatar>();
		// The blend starts at 1, so the first frames show the fixed pose and then ease toward
		// motion.
		this.m_SmoothedFixedBlend.SetNow(1f);
	}

	private float GetAnimationBetween01(float animationTime)
	{
		return MathUtils.CycleFence(animationTime, 0f, 1f);
	}

	private float CalculateOnBarAnimationTime(int loopsPerBar)
	{
		if (loopsPerBar > 0)
		{
			// For a 2 s bar with 0.5 s left, progress is 1 − 0.5/2 = 0.75. With 4 loops that
			// becomes 3.0 before wrapping.
			float barProgress = 1f - SyncController.TimeBeforeBar / SyncController.BarTimeLength;
			return this.GetAnimationBetween01(barProgress * (float)loopsPerBar);
		}
		return 0f;
	}

	private void UpdateLoopsPerBar(int loopsPerBar)
	{
		// Dropping to 0 loops, or starting from 0, takes effect at once. A change between two
		// nonzero counts waits until the phases nearly match.
		if (loopsPerBar == 0 || this.m_LoopsPerBar == 0)
		{
			this.m_LoopsPerBar = loopsPerBar;
		}
		float phase = this.m_AnimationTime;
		if (this.m_LoopsPerBar > 0)
		{
			phase = this.CalculateOnBarAnimationTime(this.m_LoopsPerBar);
		}
		if (loopsPerBar != this.m_LoopsPerBar)
		{
			float newPhase = this.CalculateOnBarAnimationTime(loopsPerBar);
			// The gap is measured both directly and with the new phase shifted by one cycle. For a
			// new phase of 0.02 and a current time of 0.97, the gaps are 0.95 and 0.05, and 0.05
			// is within the default 0.1, so the switch happens.
			float phaseGap = Mathf.Min(Mathf.Abs(newPhase - this.m_AnimationTime), Mathf.Abs(newPhase + 1f - this.m_AnimationTime));
			if (phaseGap <= this.m_MaxLoopsSwitchDistance)
			{
				this.m_LoopsPerBar = loopsPerBar;
				phase = newPhase;
			}
		}
		this.m_SmoothedFixedBlend.SetTrackingRate(this.m_StoppedBlendRate);
		// With 0 loops the blend tracks toward 1, easing the time to m_StoppedAnimationTime;
		// otherwise it tracks toward 0 and follows the bar phase.
		float targetBlend = (this.m_LoopsPerBar == 0) ? 1f : 0f;
		this.m_SmoothedFixedBlend.SetAndUpdate(Time.deltaTime, targetBlend);
		this.m_AnimationTime = Mathf.Lerp(phase, this.m_StoppedAnimationTime, this.m_SmoothedFixedBlend.Value);
	}

	protected void Update()
	{
		if (this.m_Avatar == null)
		{
			return;
		}
		float scale = 1f;
		if (this.m_Avatar.ActiveScaler != null)
		{
			scale = this.m_Avatar.ActiveScaler.GetScale();
		}
		float animationRate = 0f;
		if (this.m_Avatar != null && this.m_Avatar.ActiveAttractors != null)
		{
			if (this.m_Avatar.State.Check(AvatarStateFlag.OnGround) || this.m_Avatar.State.Check(AvatarStateFlag.Floating))
			{
				this.m_AirTime = 0f;
			}
			else
			{
				this.m_AirTime += Time.deltaTime;
			}
			// Standing on the ground or floating resets airtime. After m_AirTimeToStopAnimating
			// seconds in the air, 0.2 by default, the speed counts as zero.
			float groundSpeed = (this.m_AirTime >= this.m_AirTimeToStopAnimating) ? 0f : this.m_Avatar.GroundSpeed;
			groundSpeed = Mathf.Min(groundSpeed, this.m_Avatar.ActiveAttractors.GetCurrentMaxSpeed());
			// For example, a speed of 8 with m_AnimationSpeed 4 and scale 1 gives 2 cycles per
			// second; a nonpositive distance leaves the rate at 0.
			float distancePerCycle = this.m_AnimationSpeed * scale;
			if (distancePerCycle > 0f)
			{
				animationRate = groundSpeed / distancePerCycle;
			}
		}
		if (this.m_AnimateOnBeat)
		{
			// Zero loops wins unless a candidate is closer to the rate than the rate is to zero.
			// For a 2 s bar and a rate of 2, the candidate rates are 0.5, 1, 2, 4 and 8, so 4
			// loops is chosen.
			int bestLoopsPerBar = 0;
			float bestRateDiff = animationRate;
			float barTimeLength = SyncController.BarTimeLength;
			for (int i = 1; i <= 16; i *= 2)
			{
				float loopRate = 1f / barTimeLength * (float)i;
				float rateDiff = Mathf.Abs(loopRate - animationRate);
				if (rateDiff < bestRateDiff)
				{
					bestLoopsPerBar = i;
					bestRateDiff = rateDiff;
				}
			}
			this.UpdateLoopsPerBar(bestLoopsPerBar);
			if (barTimeLength > 0f)
			{
				// The rate uses m_LoopsPerBar, which can still hold the old count while a switch
				// is being held back.
				animationRate = 1f / barTimeLength * (float)this.m_LoopsPerBar;
			}
		}
		else
		{
			this.m_SmoothedFixedBlend.SetTrackingRate(this.m_AirBlendRate);
			// After m_MinAirTimeToFixed seconds airborne, the blend tracks toward 1 and pulls the
			// time to m_AirAnimationTime.
			if (this.m_AirTime > this.m_MinAirTimeToFixed)
			{
				this.m_SmoothedFixedBlend.SetAndUpdate(Time.deltaTime, 1f);
			}
			else
			{
				this.m_SmoothedFixedBlend.SetAndUpdate(Time.deltaTime, 0f);
			}
			float timeStep = Time.deltaTime * animationRate;
			float animationBetween = this.GetAnimationBetween01(this.m_AnimationTime + timeStep);
			this.m_AnimationTime = Mathf.Lerp(animationBetween, this.m_AirAnimationTime, this.m_SmoothedFixedBlend.Value);
		}
		this.ApplyAnimationTime(this.m_AnimationTime, animationRate, scale);
	}

	public void ApplyAnimationTime(float time, float timeRateOfChange, float scale)
	{
		if (this.m_RootAnimator)
		{
			if (this.m_Avatar)
			{
				this.m_Avatar.GetMovingFrameInfo(ref this.m_ParentFrame);
			}
			this.m_RootAnimator.Animate(time, timeRateOfChange, this.m_ParentFrame, scale);
		}
	}
}
