/*
 * Adds no behaviour to MenuHandler.
 */
using UnityEngine;
using Discord;

public class PlayerHudHandler : MenuHandler
{
}
