/*
 * While enabled, this game state spawns a view and an avatar for each joining player. It gives
 * both objects to that player's session and re-splits the screen for the new player count. The
 * join handler is added in OnEnable and removed in OnDisable.
 */
using UnityEngine;

using Discord;
using System;

public class ExamplePlayState : GameState
{
    public GameObject m_PlayerAvatarPrefab;
    public GameObject m_PlayerViewPrefab;

    public override void OnBoot()
    {
        SetAsTriggeredByFinish();
    }

    void OnEnable()
    {
        PlayerSessionManager.AddPlayerJoinHandler(OnNewPlayer);
    }

    void OnNewPlayer(PlayerSession player)
    {
        GameObject view = UnityEngine.Object.Instantiate(m_PlayerViewPrefab);
        GameObject avatar = UnityEngine.Object.Instantiate(m_PlayerAvatarPrefab);

        // Temp way to determine where the avatar should spawn
        SpawnLocation sl = SpawnLocation.GetRandomSpawnLocation();
        // With no spawn location found, the avatar keeps the prefab's own position and rotation.
        if (sl)
        {
            avatar.transform.position = sl.transform.position;
            avatar.transform.rotation = sl.transform.rotation;
        }

        player.AssignGameObject(avatar);
        player.AssignGameObject(view);

        // Runs after both objects are assigned, so the split covers the player who just joined.
        PlayerSessionManager.SplitScreenToMatchPlayerCount();
    }

    void OnDisable()
    {
        PlayerSessionManager.RemovePlayerJoinHandler(OnNewPlayer);
    }

    void Update()
    {
        
    }
}
