using UnityEngine;

/// <summary>
/// Signal used when selecting a level.
/// </summary>
public class LevelMessage : Object {
    /// <summary>
    /// Index chosen on the start screen, from 0 up to the highest unlocked.
    /// </summary>
    public int m_LevelID;
}
