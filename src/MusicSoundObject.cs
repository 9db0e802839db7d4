/*
 * Forwards sound object events to the MusicSync singleton: int and float values become RTPC
 * values, and named events are played.
 */
using UnityEngine;

public class MusicSoundObject : SoundObject 
{
	public MusicSync SyncController { get { return Discord.Singleton<MusicSync>.Instance; } }

	public override void HandleIntEvent(string name, int value, float time)
	{
		SyncController.SetRTPCValue( name, value, time );
	}
	public override void HandleFloatEvent(string name, float value, float time)
	{
		SyncController.SetRTPCValue( name, value, time );
	}
	public override void HandleEvent(string value)
	{
		SyncController.PlayEvent( value );
	}
}
