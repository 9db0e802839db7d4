/*
 * Base LOD responder that allows disabling and does nothing before it; subclasses override either.
 */
using Discord;
using UnityEngine;

public class LODResponderMonoBehaviour : ExtendedMonoBehaviour
{
	public virtual bool CanDisable()
	{
		return true;
	}

	public virtual void PreDisable()
	{
	}
}
