/*
 * Routes avatar state changes to every AvatarStateResponse beneath this object. Once booted, it
 * listens for a player joining, then for that player's root object, takes the Avatar from the root
 * and subscribes to its state changes. Each change goes to the child responses that are active and
 * enabled. Enabling re-subscribes and pushes the current state at once, and disabling
 * unsubscribes.
 */
using Discord;
using UnityEngine;

public class AvatarStateResponder : MonoBehaviour
{

    //-----------------------------------------------------------------------------
    // Instance Data
    //-----------------------------------------------------------------------------

    Avatar m_Avatar;

    /// <summary>
    /// Collected once, including inactive children, so responses enabled later are still reached.
    /// </summary>
    AvatarStateResponse[] m_Responses;



    //-----------------------------------------------------------------------------
    // MB
    //-----------------------------------------------------------------------------

    void Awake()
    {

        if (BootLoader.Booted)
        {
            PlayerSessionManager.AddPlayerJoinHandler(OnNewPlayer);
        }
    }

    void OnDestroy()
    {
        if (BootLoader.Booted)
        {
            PlayerSessionManager.RemovePlayerJoinHandler(OnNewPlayer);
            if (m_Player != null)
            {
                m_Player.RemoveNewPlayerRootHandler(OnNewPlayerRoot);
                m_Player = null;
            }
        }
    }

    void OnEnable()
    {
        if (BootLoader.Booted)
        {
            if (m_Responses == null)
            {
                m_Responses = GetComponentsInChildren<AvatarStateResponse>(true);
            }

            if (m_Avatar != null)
            {
                m_Avatar.State.AddStateChangeHandler(OnStateChange);
                // Pushes the current state so responses match it without waiting for the next
                // change.
                OnStateChange(m_Avatar.State);
            }
        }
    }

    void OnDisable()
    {
        if (m_Avatar != null)
        {
            m_Avatar.State.RemoveStateChangeHandler(OnStateChange);
        }
    }

    // Invoked from the player session manager, set avatar
    // so we can listen for changes.

    void OnNewPlayer(PlayerSession player)
    {
        m_Player = player;
        player.AddNewPlayerRootHandler(OnNewPlayerRoot);
    }

    void OnNewPlayerRoot(GameObject newRoot)
    {
        // Unsubscribes from the previous avatar, so a replaced root stops sending changes here.
        if (m_Avatar != null)
        {
            m_Avatar.State.RemoveStateChangeHandler(OnStateChange);
        }
        m_Avatar = newRoot.GetComponent<Avatar>();
        m_Avatar.State.AddStateChangeHandler(OnStateChange);
    }

    PlayerSession m_Player;

    //-----------------------------------------------------------------------------
    // Helpers
    //-----------------------------------------------------------------------------

    void OnStateChange(AvatarState newState)
    {
        // Each response is handed m_Avatar and reads the state from it.
        int count = m_Responses.Length;
        for (int i = 0; i < count; i++)
        {
            if (m_Responses[i].isActiveAndEnabled)
            {
                m_Responses[i].OnStateChange(m_Avatar);
            }
        }
    }
}
