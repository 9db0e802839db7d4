/*
 * When enabled, turns on the NonPhysicsUpDownAnimator of each listed object that is not null.
 */
using UnityEngine;
using Discord;

public class UpDownActivator : ExtendedMonoBehaviour
{
	public System.Collections.Generic.List<GameObject>  m_UpDownToEnable = null;

	void OnEnable()
	{
		int count = m_UpDownToEnable.Count;
		for(int i = 0; i < count; ++i)
		{
			// Unity's bool conversion skips both null and destroyed entries.
			if(m_UpDownToEnable[i])
			{
				m_UpDownToEnable[i].GetComponent<NonPhysicsUpDownAnimator>().enabled = true;
			}
		}
	}
}
