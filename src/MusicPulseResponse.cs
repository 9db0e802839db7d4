/*
 * Empty hooks a responder calls on pre-trigger and trigger.
 */
using UnityEngine;

public class MusicPulseResponse : MusicSyncMonoBehaviour {
	
	public virtual void OnPreTrigger( MusicPulseSource source, int note )
	{}

	public virtual void OnTrigger( MusicPulseSource source, int note )
	{}
}
