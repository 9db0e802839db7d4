/*
 * When enabled after boot, finds the TransformManager above the avatar, looks up the settings
 * mapping for its active transform prefab, and pops that mapping's jump-pulse prefab from the
 * object pool at this object's position and rotation. No pulse spawns when there is no avatar, no
 * manager, no active prefab, or when the chosen mapping has no pulse prefab.
 */
using UnityEngine;
using Discord;

public class JumpPulseSpawner : MonoBehaviour
{
    void OnEnable()
    {
        if (BootLoader.Booted && Avatar.Instance != null)
        {
            TransformManager transformManager = Avatar.Instance.GetComponentInParent<TransformManager>();

            if (transformManager != null)
            {
                GameObject transformPrefab = transformManager.ActiveTransformPrefab;
                TransformChangerSettings settings = SettingsObject.GetSettings<TransformChangerSettings>();

                TransformChangerMapping mapping = GetMapping(settings, transformPrefab);
                if (mapping != null)
                {
                    CreateObject(mapping.m_JumpPulsePrefab);
                }
            }
        }
    }

    /// <summary>
    /// Compares prefabs by reference and returns the first matching entry. An unmatched prefab gets
    /// the settings' default mapping, but a null prefab returns null.
    /// </summary>
    TransformChangerMapping GetMapping(TransformChangerSettings settings, GameObject transformPrefab)
    {
        if (transformPrefab == null)
        {
            return null;
        }
        else
        {
            int count = settings.m_TransformMappings.Count;
            for (int i = 0; i < count; i++)
            {
                TransformChangerMapping candMapping = settings.m_TransformMappings[i];
                if (transformPrefab == candMapping.m_Transform)
                {   
                    return candMapping;
                }
            }
        }

        return settings.m_DefaultMapping;
    }

    void CreateObject(GameObject prefab)
    {
        if (prefab != null)
        {
            ObjectPoolManager.Pop(prefab, transform.position, transform.rotation);
        }
    }
}
