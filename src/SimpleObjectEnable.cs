using UnityEngine;
using Discord;

// DEFINITION: Enables or Disables a game object depenging on whether or not the player is within a trigger volume
public class SimpleObjectEnable : MonoBehaviour {
    public GameObject ObjectToEnable;
    public bool m_InitialState = false;
    public bool m_TargetState = true;
    public bool m_SwitchOnExit = true;

    /// <summary>
    /// The initial state is applied only once the boot loader has run, so the object keeps its
    /// scene state before boot.
    /// </summary>
    private void Start()
    {
        if (BootLoader.Booted)
        {
            ObjectToEnable.SetActive(m_InitialState);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ObjectToEnable.SetActive(m_TargetState);
        }
    }

    /// <summary>
    /// When m_SwitchOnExit is false the object stays in m_TargetState after the player leaves.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && m_SwitchOnExit)
        {
            ObjectToEnable.SetActive(!m_TargetState);
        }
    }
}
