using System;

/// <summary>
/// Avatar state bits, combined in AvatarState. Each name is also the Animator parameter that
/// AvatarStateAnimationResponse drives, so names must match the animator.
/// </summary>
[Flags]
public enum AvatarStateFlag
{
	OnGround = 1 << 0,
	Floating = 1 << 1,
	Jumping = 1 << 2,
	Attracting = 1 << 3,
	Dropping = 1 << 4,
	Exiting = 1 << 5,
	StartExit = 1 << 6,
	Hanging = 1 << 7,
	Flying = 1 << 8,
	OverSand = 1 << 9,
	OverJumpable = 1 << 10,
	Charging = 1 << 11,
	Slinking = 1 << 12,
}
