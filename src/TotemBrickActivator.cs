/*
 * Counts Brick-tagged colliders entering its trigger; on the fourth, swaps the static totem for
 * the rigidbody totem. If the rigidbody totem was inactive, it signals and opens
 * m_PopupScreenPrefab for the nearest player. m_Triggered stops all counting afterwards.
 */
using UnityEngine;
using Discord;

public class TotemBrickActivator : ExtendedMonoBehaviour
{
    public GameObject m_rbTotem;
    public GameObject m_staticTotem;
    int m_ToppledBricks;
    bool m_Triggered = false;
    GameEvent m_TotemEnabled = new GameEvent();

    public GameObject m_PopupScreenPrefab;


	void Start () {
		m_rbTotem.SetActive(false);
		m_Triggered = false;
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if(!m_Triggered)
		{
			if(other.CompareTag("Brick"))
			{
				m_ToppledBricks++;
			}
			if(m_ToppledBricks >= 4)
			{
				// Read before activation, so the signal and popup happen only when this swap
				// actually turned the totem on.
				bool wasDisabled = m_rbTotem.activeInHierarchy != true;
				m_Triggered = true;
				m_staticTotem.SetActive(false);
				m_rbTotem.SetActive(true);

				if(wasDisabled)
				{
					m_TotemEnabled.Signal();
					var eventualHolder = PlayerSessionManager.GetNearestPlayer(this.transform.position);
					MenuManager.OpenPlayerMenu(
						m_PopupScreenPrefab,
						eventualHolder, 
						MenuOpenBehavior.addToNewLayer
					);
				}
				
			}
		}
				
	}
}
