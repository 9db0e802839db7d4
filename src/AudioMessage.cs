/// <summary>
/// What an AudioTrigger sends when entered and exited; All matches every kind in PullTrigger.
/// </summary>
public enum AudioMessage
{
	All,
	Trigger,
	Event,
	EventMarkUp,
	RtpcEnterExit,
	RtpcToObject,
	RtpcDistanceToAvatar,
	State,
}
