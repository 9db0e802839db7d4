/*
 * Keeps a coroutine waiting until MusicSync's quantisation index for the chosen beat division
 * differs from the one read at construction, which is the next boundary. Counting starts when the
 * instruction is built. Without MusicSync both reads give 0, so the wait never ends.
 */
using UnityEngine;
using Discord;

public class WaitForBeatQuantisation : CustomYieldInstruction
{
    private BeatQuantisation   m_Quantisation;
    private int                m_Start;
    
    public WaitForBeatQuantisation(BeatQuantisation quant)
    {
        m_Quantisation = quant;
        m_Start = CurrentQuantisation;
    }
    
    int CurrentQuantisation
    {
        get
        {
            if (Singleton<MusicSync>.Exists)
            {
                return Singleton<MusicSync>.Instance.GetCurrentQuantisation(m_Quantisation);
            }
            
            return 0;
        }
    }


    public override bool keepWaiting 
    {
        get{return m_Start == CurrentQuantisation || false;}
    }
}
