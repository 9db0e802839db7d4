/*
 * Any collider entering the trigger turns off the parent's MusicPulseResponder and signals
 * m_OnLilyAwake; any exit turns it back on and signals m_OnLilySleep.
 */
using UnityEngine;

#pragma warning disable 0168
#pragma warning disable 0219 

public class LilyPadPrototype : Discord.ExtendedMonoBehaviour
{
    // Beat detection
    private MusicPulseResponder m_Responder;

    public ParticleSystem m_Particles;

    Discord.GameEvent m_OnLilyAwake = new Discord.GameEvent();
    Discord.GameEvent m_OnLilySleep = new Discord.GameEvent();

    void Start ()
    {
        m_Responder = GetComponentInParent<MusicPulseResponder>();
    }

    void OnTriggerEnter(Collider other)
    {
        // The particles play only if the responder was still on, so overlapping entries start them
        // once.
        if(m_Responder.enabled)
        {
            if(m_Particles)
                m_Particles.Play();
        }
        m_Responder.enabled = false;

        m_OnLilyAwake.Signal();
    }

    void OnTriggerExit(Collider other)
    {
        m_Responder.enabled = true;

        m_OnLilySleep.Signal();
    }

}
