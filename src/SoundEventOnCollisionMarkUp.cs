/*
 * Holds inspector settings for a beat quantisation, defaulting to quarter.
 */
using UnityEngine;

public class SoundEventOnCollisionMarkUp : MonoBehaviour {
    public bool m_arbitraryQuantisation = false;
    public BeatQuantisation m_BeatQuantisation = BeatQuantisation.Quarter;
}
