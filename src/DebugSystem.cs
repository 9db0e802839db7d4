/*
 * Declares DebugSystem as a DiscordSystem of itself and adds no members.
 */
using UnityEngine;
using Discord;

public class DebugSystem : DiscordSystem<DebugSystem>
{
}
