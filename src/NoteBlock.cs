/*
 * An empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using Discord;

public class NoteBlock : MonoBehaviour
{

}
