// Receives the int and float values a GameEventMonitor on the same object signals.
namespace Discord
{
	public class ValueReceiverMonoBehaviour : ExtendedMonoBehaviour
	{
		public virtual void OnIntEvent(string ev, int value) { }
		public virtual void OnFloatEvent(string ev, float value) { }
	}
}
