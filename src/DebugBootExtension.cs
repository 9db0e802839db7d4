/*
 * Boot extension that registers DebugSystem when the boot loader asks for systems.
 */
using UnityEngine;
using Discord;

public class DebugBootExtension : BootExtension
{
    public override void AddSystems(BootLoaderMonoBehaviour boot)
    {
        boot.AddSystem<DebugSystem>();
    }
}
