/*
 * A trigger that, for each Gobbler-tagged collider entering it, raises an event, sends
 * OnGobblerEaten to that object, then destroys it.
 */
using UnityEngine;
using Discord;

public class GobblerKillZone : ExtendedMonoBehaviour {

	GameEvent m_KilledAGobbler = new GameEvent();
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Gobbler"))
		{
			m_KilledAGobbler.Signal();
			other.gameObject.SendMessage("OnGobblerEaten", this, SendMessageOptions.DontRequireReceiver );
			Destroy(other.gameObject);
		}
	}
}
