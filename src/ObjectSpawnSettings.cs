/*
 * Holds named lists of prefabs. GetPrefabs returns the stored list of the first config whose id
 * equals configId exactly, or null when none matches. Changing the returned list changes these
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectSpawnSettings : MonoBehaviour
{
    [System.Serializable]
    public class ObjectSpawnConfig
    {
        public string               m_Id;
        public List<GameObject>     m_Prefabs = new List<GameObject>();
    }

    public List<ObjectSpawnConfig> m_Configs = new List<ObjectSpawnConfig>();

    public List<GameObject> GetPrefabs(string configId)
    {
        int count = m_Configs.Count;
        for (int i = 0; i < count; i++)
        {
            if (m_Configs[i].m_Id == configId)
            {
                return (m_Configs[i].m_Prefabs);
            }
        }

        return null;
    }
}
