/*
 * Holds only an inspector-set place name string and defines no behaviour.
 */
using UnityEngine;
using Discord;

public class DebugTeleport : MonoBehaviour
{
    public string m_Place;
}
