// Receives both the events and the values a GameEventMonitor on the same object signals.
namespace Discord
{
	public class EventAndValueReceiverBehaviour : ExtendedMonoBehaviour
	{
		public virtual void OnEvent(string ev) { }
		public virtual void OnIntEvent(string ev, int value) { }
		public virtual void OnFloatEvent(string ev, float value) { }
	}
}
