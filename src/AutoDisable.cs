/*
 * Deactivates its own game object as soon as Start runs.
 */
using UnityEngine;
using Discord;

public class AutoDisable : ExtendedMonoBehaviour {


	void Start()
	{
		this.gameObject.SetActive(false);
	}
}
