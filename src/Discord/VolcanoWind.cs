/*
 * Starts this object's Wwise ambient event each time it is enabled, and stops that playing
 * instance with a 1500 ms fade each time it is disabled.
 */
using UnityEngine;

namespace Discord
{
    public class VolcanoWind : MonoBehaviour
    {
        // Turn off the wind when disabled, on when enabled
        AkAmbient m_ambientEvent;

        private void Awake()
        {
            m_ambientEvent = GetComponent<AkAmbient>();
        }

        public void OnDisable()
        {
            AkSoundEngine.StopPlayingID(m_ambientEvent.playingId, 1500);
        }

        public void OnEnable()
        {
            m_ambientEvent.HandleEvent(gameObject);
        }
    }
}
