/*
 * Charge that attracts bubbles while held. It refuses to start while dropping or exiting, sets the
 * Attracting flag to match the base result, then signals, plays the branch particle and adds a
 * bubble pulse at the avatar's ground position. While charging, UpdateAudio drives a global RTPC
 * from bubble count and time held. Stopping ends the particle, clears the flag if the base stop
 * succeeded, and ramps the RTPC to zero in a coroutine run on the MusicSync instance.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class Absorb : Charge
{
    private AbsorbParticle m_AbsorbParticle;
  
    
    
    private GameEvent m_AttractStart = new GameEvent();
    private GameEvent m_AttractStop = new GameEvent();
    WwiseRtpc m_ChargeTimeComposite;


    IEnumerator stopAttractRoutine;
    /// <summary>
    /// Baseline added to every audio value before bubbles and charge time.
    /// </summary>
    int m_minBubbleAttractNo = 60;
    void OnEnable()
    {
        CheckForOrAddComponent<SoundObject>(this.gameObject);
        base.OnEnable();
       
        // Created anew on each enable with a 0 to 100 range, reset to zero and registered
        // globally.
        m_ChargeTimeComposite = WwiseRtpc.CreateGlobalRtpc("BubbleAttract", "Attract_Bubbles", 0.0f, 100.0f, 0, 100,false,0.3f);
        m_ChargeTimeComposite.SetValue(0.0f);
        WwiseRtpc.RegisterGlobalRtpc(m_ChargeTimeComposite);
        
    }

    /// <summary>
    /// Far below any value UpdateAudio computes from its 60 baseline, so the first call pushes a
    /// value.
    /// </summary>
    float m_CachedValue = -10000.0f;

    protected override bool StartCharging()
    {
        if (m_Avatar.State.Check(AvatarStateFlag.Dropping | AvatarStateFlag.Exiting | AvatarStateFlag.StartExit ))
        {
            return false;
        }

        bool started = base.StartCharging();
        m_Avatar.State.Set(AvatarStateFlag.Attracting, started);

        if (started)
        {   
            m_AttractStart.Signal();
            if (m_AbsorbParticle == null)
            {
                //START AFX
                m_AbsorbParticle = m_AbsorbParticle = BranchRootMarker.GetComponentFromBranchRoot<AbsorbParticle>(this.transform);
            }

            if (m_AbsorbParticle != null)
            {
                m_AbsorbParticle.StartEmitting();
            }
            //END AFX

            BubbleManager.AddPulse(m_Avatar.GroundPosition, 50.0f, 7.0f, 1000f);
        }
        return started;
    }

    public override void UpdateAudio ()
    {
     
        // For example, 20 bubbles after 2 seconds of charging gives 60 + 20 + 2 × 3 = 86.
        float targetValue = m_minBubbleAttractNo + m_Avatar.BubbleNumber + (Time.time - m_TimeStartCharging) * 3.0f;
       
        // Pushes only on a change above 0.001, so a steady value is not resent every frame.
        if (Mathf.Abs(m_CachedValue - targetValue) > 0.001f)
        {
            m_CachedValue = targetValue;
          
            m_ChargeTimeComposite.Update(targetValue);
        }
    }

    public override bool StopCharging()
    {
        if (m_AbsorbParticle != null)
        {
            m_AbsorbParticle.StopEmitting();
        }

        bool stopped = base.StopCharging();

        m_AttractStop.Signal();

        if (m_Avatar != null)
        {
            m_Avatar.State.Set(AvatarStateFlag.Attracting, !stopped);
           
            StopAttract();
        }

       
        
        return stopped;
    }
    

    public void StopAttract()
    {
      
        //could be called from editor;
        if (MusicSync.Exists && MusicSync.Instance.isActiveAndEnabled)
        {
            // Cancels a ramp still running so two ramps do not fight over the value.
            if (stopAttractRoutine != null)
            {
               
                MusicSync.Instance.StopCoroutine(stopAttractRoutine);
            }

            stopAttractRoutine = m_ChargeTimeComposite.RunRtpc(0.0f, false);

            MusicSync.Instance.StartCoroutine(stopAttractRoutine);
        }
    }
}
