/*
 * Deactivates the assigned object, if one is set, each time this component is enabled.
 */
using UnityEngine;

public class ObjectDisable : MusicSyncMonoBehaviour {

	public GameObject m_ObjectToDisable;

	void OnEnable()
	{
		if(m_ObjectToDisable != null)
		{
			m_ObjectToDisable.SetActive(false);
		}
	}

}
