/*
 * While enabled, gives each joining player a new view and avatar from the prefabs, assigns both to
 * the player's session and re-splits the screen. No spawn point is applied, so the avatar keeps
 * the prefab's transform.
 */
using UnityEngine;

using Discord;
using System;

public class SimplePlayHandler : ExtendedMonoBehaviour
{
    public GameObject m_PlayerAvatarPrefab;
    public GameObject m_PlayerViewPrefab;

    void OnEnable()
    {
        PlayerSessionManager.AddPlayerJoinHandler(OnNewPlayer);
    }

    void OnDisable()
    {
        PlayerSessionManager.RemovePlayerJoinHandler(OnNewPlayer);
    }

    void OnNewPlayer(PlayerSession player)
    {
        GameObject view = UnityEngine.Object.Instantiate(m_PlayerViewPrefab);
        GameObject avatar = UnityEngine.Object.Instantiate(m_PlayerAvatarPrefab);

        player.AssignGameObject(avatar);
        player.AssignGameObject(view);

        PlayerSessionManager.SplitScreenToMatchPlayerCount();
    }
}
