/*
 * Boot extension hook for music sync whose AddSystems adds no systems.
 */
using UnityEngine;
using Discord;

public class MusicSyncBootExtension : BootExtension
{
	public override void AddSystems( BootLoaderMonoBehaviour boot )
	{
	}
}
