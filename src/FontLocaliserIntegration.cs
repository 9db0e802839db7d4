/*
 * Boot extension that instantiates FontLocaliser from m_Prefab in AddSystems and calls its
 * HandleBoot in PreBoot.
 */
using UnityEngine;
using Discord;

public class FontLocaliserIntegration : BootExtension
{
    public GameObject m_Prefab;

    public override void AddSystems(BootLoaderMonoBehaviour boot)
    {
        boot.InstantiateSystemPrefab<FontLocaliser>(m_Prefab);
    }

    public override void PreBoot()
    {
        Singleton<FontLocaliser>.Instance.HandleBoot();
    }
}
