// Base of game states: listens to GameFlow events under its own name.
using UnityEngine;

namespace Discord
{
	public class GameFlowMonoBehaviour : ExtendedMonoBehaviour
	{
		public void ListenForEvent(string ev, ObjectDelegate call)
		{
			GameFlow.ListenForEvent(ev, this, call);
		}

		public void StopListening()
		{
			GameFlow.StopListening(this);
		}
	}
}
