/*
 * Destroys m_ObjectToKill m_TimeTillDeath seconds after anything tagged Player enters this
 * trigger; each entry starts its own countdown coroutine.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class SelfDestroyAfterTime : ExtendedMonoBehaviour {

	[SerializeField]
	public float m_TimeTillDeath;
	[SerializeField]
	public GameObject m_ObjectToKill;

	void OnTriggerEnter (Collider other)
	{
		if (other.CompareTag("Player")) // check if player is touching
		{
			StartCoroutine(WaitAndKill(m_TimeTillDeath));
		}
	}

	IEnumerator WaitAndKill(float waitTime) {
		yield return YieldUtils.Seconds (waitTime);
		Destroy (m_ObjectToKill);
	}
}
