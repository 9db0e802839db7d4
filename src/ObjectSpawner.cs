/*
 * When enabled after boot, instantiates m_Prefab at this transform, or at and under m_ToBeParent
 * when one is set; it spawns again on each later enable.
 */
using UnityEngine;
using Discord;

public class ObjectSpawner : MonoBehaviour
{

    public GameObject m_Prefab;
    public Transform m_ToBeParent;
    void OnEnable()
    {
        if (m_Prefab && BootLoader.Booted)
        {
            if (m_ToBeParent == null)
            {
                Instantiate(m_Prefab, transform.position, transform.rotation);
            }
            else
            {
                Instantiate(m_Prefab, m_ToBeParent.position, m_ToBeParent.rotation, m_ToBeParent);
            }
        }
    }
}
