/*
 * On each enable, hides m_Object, shows it after m_TimeTillEnabled seconds, then hides it again
 * after m_TimeTillDisabled more seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ObjectDisableCountDown : MonoBehaviour {

	public GameObject m_Object;
	public float m_TimeTillEnabled;
	public float m_TimeTillDisabled;
	void OnEnable()
	{
		m_Object.SetActive(false);
		StartCoroutine(WaitandDeactivate(m_TimeTillEnabled));		
	}

	IEnumerator WaitandDeactivate(float waitTime)
	{
		yield return YieldUtils.Seconds(waitTime);
		// Each step re-checks m_Object, since it may be destroyed during the wait.
		if(m_Object != null)
		{
		m_Object.SetActive(true);
		}
		yield return YieldUtils.Seconds(m_TimeTillDisabled);
		if(m_Object != null)
		{
			m_Object.SetActive(false);
		}
	}
}
