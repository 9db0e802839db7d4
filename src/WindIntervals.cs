/*
 * Switches this object's WindVolume on and off in time with the music. First it waits
 * m_BeatsToWait beats. After that, each step reads the next entry of a repeating boolean pattern
 * and sets the wind either to the value captured at Start or to zero. It then waits
 * m_QuartersBetweenChanges quarter changes before the next step. Particle emission follows the
 * wind state, and a game event is signalled each time the wind turns on.
 */
using UnityEngine;

using System.Collections.Generic;

using Discord;

public class WindIntervals : MusicSyncMonoBehaviour
{


    /// <summary>
    /// Starts false, so a pattern that begins with false changes nothing on its first step.
    /// </summary>
    bool m_blowing;

    public int m_QuartersBetweenChanges = 1;
    public int m_BeatsToWait;
    private Vector3 m_OriginalWind;
    private WindVolume m_WindVolume;
    public List<bool> m_Pattern;
    private int m_BeatWait;
    private int m_QuarterWait;
    private int m_CurrQuarter;
    private int m_CurrBeat;
    private int m_CurrSlot;

    public GameObject m_PFX = null;
    private ParticleSystem m_PSystem = null;
    private GameEvent m_BlowingWind = new GameEvent();

    // Use this for initialization
    void Start()
    {
        // A missing pattern, or one with fewer than two entries, is replaced by a default
        // eight-step pattern.
        if (null == m_Pattern || m_Pattern.Count < 2)
        {
            m_Pattern = new List<bool>();
            m_Pattern.Add(false);
            m_Pattern.Add(false);
            m_Pattern.Add(true);
            m_Pattern.Add(true);
            m_Pattern.Add(false);
            m_Pattern.Add(true);
            m_Pattern.Add(false);
            m_Pattern.Add(true);
        }


        m_WindVolume = gameObject.GetComponent<WindVolume>();

		if (m_PFX != null)
		{
			m_PSystem = m_PFX.GetComponent<ParticleSystem>();
		}
        m_OriginalWind = m_WindVolume.m_Wind;
        m_BeatWait = m_BeatsToWait;
        m_CurrSlot = 0;
    }

    void EnableParticles(bool enabled)
	{
		if (m_PSystem != null)
		{
			ParticleSystem.EmissionModule emission = m_PSystem.emission;
			emission.enabled = enabled;
		}
    }

    void SetWindActive(bool value)
    {
        // Acts only on a change, so consecutive true entries signal the event just once.
        if (value != m_blowing)
        {
            m_blowing = value;

            EnableParticles(m_blowing);

            if (m_blowing)
            {
                m_BlowingWind.Signal();
                m_WindVolume.m_Wind = m_OriginalWind;
            }

            else if (!m_blowing)
            {
				m_WindVolume.m_Wind = VectorUtils.zero3;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Beats are counted by watching for SyncController.CurrentBeat to change. m_CurrQuarter is
        // kept in step so the first quarter wait starts from the present quarter.
        if (m_BeatWait > 0)
        {
            if (SyncController.CurrentBeat != m_CurrBeat)
            {
                m_BeatWait--;
                m_CurrBeat = SyncController.CurrentBeat;
                m_CurrQuarter = SyncController.CurrentQuarter;
            }
        }
        else if (m_QuarterWait > 0)
        {
            if (SyncController.CurrentQuarter != m_CurrQuarter)
            {
                m_QuarterWait--;
                m_CurrQuarter = SyncController.CurrentQuarter;
            }
        }
        else
        {
            if (m_Pattern.Count > 0)
            {
                // The modulo wraps the slot: with eight entries, slot 9 reads entry 1.
                SetWindActive(m_Pattern[m_CurrSlot % m_Pattern.Count]);
            }
            m_CurrSlot++;
            m_CurrQuarter = SyncController.CurrentQuarter;
            // With the default of 1, the next pattern entry applies on the frame after the quarter
            // changes.
            m_QuarterWait = m_QuartersBetweenChanges;
        }
    }
}
