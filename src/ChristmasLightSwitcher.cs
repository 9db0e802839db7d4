/*
 * Groups the child mesh renderers by which MaterialChanger override material they share. Then,
 * every m_SwitchRate seconds, it swaps which group the first two changers target, so two sets of
 * lights alternate. It runs only once booted and indexes changers 0 and 1, so it needs at least
 * two.
 */
using Discord;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChristmasLightSwitcher : MonoBehaviour
{
    public float m_SwitchRate = 2.0f;

    public MaterialChanger[] m_MaterialChangers;

    private List<GameObject>[] m_LightGroups;
    private int m_index = 0;

    void Start()
    {
        if (BootLoader.Booted)
        {
            int numMatChangers = m_MaterialChangers.Length;

            Material[] materials = new Material[numMatChangers];
            m_LightGroups = new List<GameObject>[numMatChangers];

            for (int i = 0; i < numMatChangers; ++i)
            {
                m_LightGroups[i] = new List<GameObject>();
                materials[i] = m_MaterialChangers[i].m_MaterialOverride;
            }

            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in renderers)
            {
                for (int i = 0; i < numMatChangers; ++i)
                {
                    // A renderer joins only the first group whose material matches; renderers with
                    // no match are left out.
                    if (renderer.sharedMaterial.Equals(materials[i]))
                    {
                        m_LightGroups[i].Add(renderer.gameObject);
                        break;
                    }
                }
            }

            StartCoroutine(SwapLights());
        }
    }

    IEnumerator SwapLights()
    {
        while (true)
        {
            // Toggles between 0 and 1, and the first pass sets 1, so changer 0 starts on group 1
            // and changer 1 on group 0.
            m_index = (m_index + 1) % 2;

            m_MaterialChangers[0].SetTargets(m_LightGroups[m_index]);
            m_MaterialChangers[1].SetTargets(m_LightGroups[1 - m_index]);

            yield return YieldUtils.Seconds(m_SwitchRate);
        }
    }
}
