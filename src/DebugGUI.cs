/*
 * Holds a visibility flag and two GUI styles, with no behaviour of its own.
 */
using UbiServices;
using UnityEngine;
using Discord;

public class DebugGUI : MonoBehaviour
{
    public bool m_Visible = false;

    public GUIStyle m_BoxStyle = new GUIStyle();
    public GUIStyle m_TextStyle = new GUIStyle();
}
