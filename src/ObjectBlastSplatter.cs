/*
 * On its first enable after boot, activates each listed object and gives it an ObjectSplat, flung
 * straight away from this object's position at a random speed between m_MinSpeed and m_MaxSpeed
 * and carrying the material to apply on landing. It then signals a start event. m_Fired stops
 * later enables from launching again.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ObjectBlastSplatter : ExtendedMonoBehaviour
{
    public List<GameObject> m_Objects;
    public Material         m_MaterialChange;

    public float            m_MinSpeed = 1f;
    public float            m_MaxSpeed = 2f;

    private bool            m_Fired;

    GameEvent m_ObjectSplatStart = new GameEvent();

    void OnEnable()
    {
        if (!m_Fired && BootLoader.Booted)
        {
            int count = m_Objects.Count;

            for (int i = 0; i < count; i++)
            {
                if (m_Objects[i] != null)
                {
                    m_Objects[i].SetActive(true);

                    // An object sitting exactly at this object's position gets a zero direction,
                    // so it starts at rest and simply falls.
                    Vector3 vDir = (m_Objects[i].transform.position - transform.position).normalized;
                    Vector3 v = vDir * Random.Range(m_MinSpeed, m_MaxSpeed);

                    ObjectSplat o = CheckForOrAddComponent<ObjectSplat>(m_Objects[i], true);

                    o.m_Velocity = v;
                    o.m_MaterialChange = m_MaterialChange;

                    o.enabled = true;
                }
            }

            m_ObjectSplatStart.Signal();

            m_Fired = true;
        }
    }
}
