using UnityEngine;

/// <summary>
/// Marks the repeller of a music stem puzzle, found from the branch root; its position is where
/// the puzzle's lights look, and its parent LightCounter is the puzzle.
/// </summary>
public class MusicStemRepeller : MonoBehaviour
{
}
