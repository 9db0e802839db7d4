/*
 * A player-specific behaviour that adds no members of its own.
 */
using UnityEngine;
using Discord;

public class ControllerExtraBubbles : Discord.PlayerSpecificMonoBehaviour
{
}
