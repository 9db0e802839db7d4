// Receives the events a GameEventMonitor on the same object signals.
namespace Discord
{
	public class EventReceiverMonoBehaviour : ExtendedMonoBehaviour
	{
		public virtual void OnEvent(string ev) { }
	}
}
