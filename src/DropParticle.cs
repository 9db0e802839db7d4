/*
 * Swaps two optional particle systems: starting plays one and stops the other, and stopping
 * reverses both.
 */
using UnityEngine;

public class DropParticle : MonoBehaviour
{

    public ParticleSystem m_PlayParticle;
    public ParticleSystem m_StopParticle;

    public void StartEmitting()
    {
        if (m_PlayParticle != null)
        {
            m_PlayParticle.Play();
        }

        if (m_StopParticle != null)
        {

            m_StopParticle.Stop();
        }
    }

    public void StopEmitting()
    {
        if (m_PlayParticle != null)
        {
            m_PlayParticle.Stop();
        }

        if (m_StopParticle != null)
        {
            m_StopParticle.Play();
        }
    }
}
