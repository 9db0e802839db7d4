/*
 * When a Player-tagged collider enters, a coroutine waits two seconds and then calls RestartLevel;
 * each entry starts another wait.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class LevelLoader : MonoBehaviour {

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player"))
		{
			StartCoroutine(WaitandRestart(2f));
		}
	}

	IEnumerator WaitandRestart(float waitTime)
	{
		yield return YieldUtils.Seconds(waitTime);
		RestartLevel();
	}

	void RestartLevel()
	{
	}
}
