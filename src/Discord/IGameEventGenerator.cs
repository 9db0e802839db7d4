// A component that raises game events and gathers its sources again when GameEventMonitor asks.
namespace Discord
{
	public interface IGameEventGenerator
	{
		void ReGather();
	}
}
