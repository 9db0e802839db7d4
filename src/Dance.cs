using UnityEngine;
using Discord;
using System.Collections.Generic;

/// <summary>
/// This class periodically switches to different attractor sets based on the time since the last attractor set changed.
/// Each attractor set needs to have a corresponding time that it will stay active before switching to the next attractor set.
/// </summary>
public class Dance : AbilityBase {

    public List<GameObject> m_AttractorSets;
    public List<int> m_SetTimings;
    public int m_DefaultSetTiming;

    // keeps track of the number of beats remaining until this attractor set changes
    private int m_CurrentBeatsRemaining;

    // accumulation of the number of beats accumulated per frame
    private int m_BeatCount;

    // current index into the m_AttractorSets/m_SetTimings array.
    private int m_CurrentAttractorSet = -1;
    public float m_SwitchTime = 1.0f;


    new void Start()
    {
        base.Start();
        MusicSyncComponent.CallOnMusicBeat(OnBeat);
        m_CurrentBeatsRemaining = m_DefaultSetTiming;
    }

    private void OnBeat()
    {
        // Beats are counted here and consumed in UpdateAbility, so several beats in one frame are
        // all applied.
        m_BeatCount++;
        
    }

    void OnDisable()
    {
        base.OnDisable();
        if (m_CurrentAttractorSet != -1)
        {
            TransformDefinition xfm = GetComponent<TransformDefinition>();
            if (xfm)
            {
                xfm.PopAttractorSet(m_AttractorSets[m_CurrentAttractorSet]);
            }
            m_CurrentAttractorSet = -1;
        }
        m_CurrentBeatsRemaining = m_DefaultSetTiming;
    }

    public override void UpdateAbility(bool triggered)
    {
        m_CurrentBeatsRemaining -= m_BeatCount;

        m_BeatCount = 0;
       
        int newSet = m_CurrentAttractorSet;
        // Several beats in one frame can pass zero, so any count at or below zero switches.
        if (m_CurrentBeatsRemaining <= 0)
        {
            newSet++;

            // revert back to default state when done with attractor sets
            if (newSet >= m_AttractorSets.Count || newSet >= m_SetTimings.Count)
            {
                newSet = -1;
                m_CurrentBeatsRemaining = m_DefaultSetTiming;
            }
            else
            {
                m_CurrentBeatsRemaining = m_SetTimings[newSet];
            }
        }

        if (newSet != m_CurrentAttractorSet)
        {
            TransformDefinition xfm = GetComponent<TransformDefinition>();
            if (xfm)
            {
                // The old set is popped before the new one is pushed so only one dance set is on
                // the stack.
                if (m_CurrentAttractorSet != -1)
                {
                    xfm.PopAttractorSet(m_AttractorSets[m_CurrentAttractorSet]);
                }
                if (newSet != -1)
                {
                    xfm.PushAttractorSet(m_AttractorSets[newSet]);
                }
            }

            m_CurrentAttractorSet = newSet;
        }
    }


}
