/// <summary>
/// How an AudioTrigger fires: on collider enter and exit (the default); Explicit also lets
/// AudioOnTrigger.PullTriggers reach it; LifeTime fires once at start and once at destroy.
/// </summary>
public enum TriggerType
{
	Collider,
	Explicit,
	LifeTime,
}
