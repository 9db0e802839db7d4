using UnityEngine;

/// <summary>
/// The slinky form of the avatar: its presence under the player root lets bubbles transform the
/// player and keeps magnets off; while enabled the avatar is in the Slinking state.
/// </summary>
public class SlinkyController : MonoBehaviour
{
	void OnEnable()
	{
		Avatar avatar = GetComponentInParent<Avatar>();
		if (avatar != null)
		{
			avatar.State.Enable(AvatarStateFlag.Slinking);
		}
	}

	void OnDisable()
	{
		Avatar avatar = GetComponentInParent<Avatar>();
		if (avatar != null)
		{
			avatar.State.Disable(AvatarStateFlag.Slinking);
		}
	}
}
