/*
 * Each time this object is enabled, waits two seconds, then re-enables the totem parent's capsule
 * collider, moves the parent to this object's pose, shows the collectible and deactivates this
 * object.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class TotemSwitch : MonoBehaviour
{
	public GameObject m_CollectibleObject;
	public GameObject m_TotemParent;
	
	void OnEnable()
	{
		StartCoroutine(WaitAndDisable(2f));
	}
	
	IEnumerator WaitAndDisable(float waitTime)
    {
		yield return YieldUtils.Seconds (waitTime);
		{
			m_TotemParent.GetComponent<CapsuleCollider>().enabled = true;
			m_TotemParent.transform.position = gameObject.transform.position;	
			m_TotemParent.transform.rotation = gameObject.transform.rotation;
			m_CollectibleObject.SetActive(true);
			gameObject.SetActive(false);
		}
	}
}
