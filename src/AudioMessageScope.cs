/// <summary>
/// Whether an AudioTrigger's event or RTPC is global or posted on the trigger's own SoundObject.
/// </summary>
public enum AudioMessageScope
{
	Global,
	Local,
}
