/*
 * Always refuses LOD disabling for its object.
 */
using UnityEngine;

public class LODResponder_Blocker : LODResponderMonoBehaviour
{
	public override bool CanDisable()
	{
		return false;
	}
}
