/*
 * Allows LOD disabling only when every AvatarStateResponse below it, gathered once at Start,
 * allows it; finding none allows it.
 */
using UnityEngine;

public class LODResponderAvatarState : LODResponderMonoBehaviour
{
	AvatarStateResponse[]		m_Responses;

	void Start()
	{
		m_Responses = GetComponentsInChildren<AvatarStateResponse>();
	}

	public override bool CanDisable()
	{
		int count = m_Responses.Length;

		for (int i=0; i<count; i++)
		{
			if (m_Responses[i].CanDisable() == false)
				return false;
		}

		return true;
	}
}
