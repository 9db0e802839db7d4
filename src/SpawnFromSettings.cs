/*
 * On each enable after boot, instantiates every prefab in the ObjectSpawnSettings config named
 * m_ConfigName at this object's position, under m_Parent when one is set. A missing config spawns
 * nothing. Each re-enable spawns a fresh set.
 */
using UnityEngine;
using Discord;

public class SpawnFromSettings : MonoBehaviour
{
    public string m_ConfigName;
    public GameObject m_Parent;

    ObjectSpawnSettings m_Settings;

    protected GameObject CreateObject(GameObject prefab)
    {
        GameObject obj = InstantiateExtensions.Instantiate(m_Parent ? m_Parent.transform : null, prefab, transform.position, default(Quaternion));
        // DontSave keeps spawned objects out of saved scenes. It also stops them being destroyed
        // on scene load.
        obj.hideFlags = HideFlags.DontSave;

        return obj;
    }

    void OnEnable()
    {
        if (BootLoader.Booted)
        {
            m_Settings = SettingsObject.GetSettings<ObjectSpawnSettings>();

            var prefabs = m_Settings.GetPrefabs(m_ConfigName);

            if (prefabs != null)
            {
                int count = prefabs.Count;

                for (int i = 0; i < count; i++)
                {
                    CreateObject(prefabs[i]);
                }
            }
        }
    }
}
