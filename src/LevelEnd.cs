using UnityEngine;
using Discord;

public class LevelEnd : ExtendedMonoBehaviour
{
	public string		m_RequiredTag = "Key";
	
	// Use this for initialization
	void Start()
	{
	}
	
	/// <summary>
	/// Only a collider with the required tag completes the level, credited to the nearest player.
	/// </summary>
	void OnTriggerEnter( Collider other )
	{
		// We expect to receive hits on pedestal and collector 
		// Ensure only the one with a key will complete the level

		if (other.CompareTag(m_RequiredTag))
		{
			PlayerSession player = PlayerSessionManager.GetNearestPlayer( transform.position );
			GameFlow.SignalEvent("LevelComplete", player);
		}
	}
}
