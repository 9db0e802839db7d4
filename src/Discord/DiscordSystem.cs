// Base of the framework's systems: a Singleton the boot loader creates or a scene holds.
using UnityEngine;

namespace Discord
{
	public class DiscordSystem<T> : Singleton<T> where T : MonoBehaviour
	{
	}
}
