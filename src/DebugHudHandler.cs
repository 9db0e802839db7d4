/*
 * Player-specific behaviour whose only member is a toggle key, F10 by default.
 */
using UnityEngine;

using Discord;

public class DebugHudHandler : PlayerSpecificMonoBehaviour
{
    public KeyCode m_ToggleOnKey = KeyCode.F10;
}
