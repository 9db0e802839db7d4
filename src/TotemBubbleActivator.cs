/*
 * On the first player entry, swaps the static totem for the rigidbody totem. If that totem was
 * inactive, it signals and opens m_PopupScreenPrefab for the nearest player; later entries do
 * nothing.
 */
using UnityEngine;
using Discord;

public class TotemBubbleActivator : ExtendedMonoBehaviour
{
    public GameObject m_rbTotem;
    public GameObject m_staticTotem;
    bool m_Triggered = false;
    GameEvent m_TotemEnabled = new GameEvent();

    public GameObject m_PopupScreenPrefab;


	void Start () {
		m_rbTotem.SetActive(false);
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if(!m_Triggered && other.CompareTag("Player"))
		{
			// Captured before SetActive, so the popup appears only if this call activated the
			// totem.
			bool wasDisabled = m_rbTotem.activeInHierarchy != true;
			m_Triggered = true;
			m_staticTotem.SetActive(false);
			m_rbTotem.SetActive(true);

			if (wasDisabled)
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
