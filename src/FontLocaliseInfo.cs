/*
 * Stores a Text's first-seen font and size so FontLocaliser rescales from them.
 */
using UnityEngine;

public class FontLocaliseInfo : MonoBehaviour
{
    public Font font;
    public float size;
}
