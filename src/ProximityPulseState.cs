/*
 * Unlocks a music pulse while a player is inside this sphere trigger, and locks it again once no
 * zone sharing the same pulse state holds a player. A static StringIndexedSet counts entries
 * across all instances, so the first entry unlocks and the last exit locks. Start moves and
 * resizes the sphere to enclose spheres of m_LightPuzzleDistance around every light of the parent
 * LightCounter.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class ProximityPulseState : MonoBehaviour
{
    public string m_PulseState = "Light";

    /// <summary>
    /// Static, so every zone with the same m_PulseState adds to one shared count.
    /// </summary>
    private static StringIndexedSet m_States = new StringIndexedSet();

    private LightCounter m_Counter;

    public float m_LightPuzzleDistance = 25.0f;

    private SphereCollider m_SphereCollider;

    // Entries this zone added to the shared set.
    private int m_Entries;

    // Use this for initialization
    void Start()
    {
        if(BootLoader.Booted)
        {
            m_Counter = GetComponentInParent<LightCounter>();

            m_SphereCollider = GetComponent<SphereCollider>();
            if(m_SphereCollider)
            {  

                // Needs a LightCounter in a parent whenever a SphereCollider is present.
                int lightCount = m_Counter.m_AllLights.Count;

                // With no lights the sphere stays at this object's position; otherwise the first
                // light replaces it and each later light grows it.
                DSphere sphere = new DSphere(transform.position, m_LightPuzzleDistance);

                for(int i = 0; i < lightCount; i++)
                {
                    if(i == 0)
                    {
                        sphere = new DSphere(m_Counter.m_AllLights[i].transform.position, m_LightPuzzleDistance);
                    }
                    else
                    {
                        sphere.Add(m_Counter.m_AllLights[i].transform.position, m_LightPuzzleDistance);
                    }
                }

                transform.position = sphere.position;

                // Set as the collider's local radius; the gizmo multiplies it by the x scale.
                m_SphereCollider.radius = sphere.radius;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            TurnOnOff(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            TurnOnOff(false);
        }
    }

    void TurnOnOff(bool isOn)
    {
        // Without a LightCounter, nothing is counted or unlocked.
        if(m_Counter != null)
        {
            m_Entries += isOn ? 1 : -1;
            if(isOn)
            {
                m_States.Add(m_PulseState);
                
                // A count of 1 means this is the first entry across all zones for the state.
                if(m_States.ObjectCount(m_PulseState) == 1)
                {
                    MusicSync.UnlockPulse(m_PulseState, "Light");
                }
            }
            else
            {
                m_States.Remove(m_PulseState);
                
                if(m_States.ObjectCount(m_PulseState) == 0)
                {
                    MusicSync.LockPulse(m_PulseState, "Light");
                }
            }
        }
    }
           
    void OnDisable()
    {
        // Removes only the entries this zone added, so other zones keep theirs.
        while(m_Entries > 0)
        {
            TurnOnOff(false);
        }
    }

    void OnDrawGizmos()
    {
        SphereCollider col = GetComponent<SphereCollider>();
        
        if(col)
        {
            // Drawn red while any zone holds an entry for this state.
            Gizmos.color = m_States.Contains(m_PulseState) ? Color.red : Color.white;
            Gizmos.DrawWireSphere(transform.position, col.radius * transform.lossyScale.x);
        }
    }
}
