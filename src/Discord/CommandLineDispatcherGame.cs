using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Dont use this, game specific
	/// </summary>
	public class CommandLineDispatcherGame : MonoBehaviour
	{
		void Awake()
		{
			// Kept alive across scene loads.
			DontDestroyOnLoad(gameObject);
		}
	}
}
