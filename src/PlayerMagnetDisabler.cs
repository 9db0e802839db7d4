/*
 * When enabled, finds every PlayerMagnet under this object's branch root and force-disables each
 * one. Idle magnets lock into Disabled; holding magnets drop the player with a jump and stay
 * disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class PlayerMagnetDisabler : PlayerSpecificMonoBehaviour {
	void OnEnable()
	{
        if(BootLoader.Booted)
        {
            var magnets = TempObjects.Get<List<PlayerMagnet>>();
            
            BranchRootMarker.GetComponentsFromBranchRoot(this.transform, magnets, true);
            
            for(int i = 0, iEnd = magnets.Count; i < iEnd; ++i)
            {
                magnets[i].DropAndDisable(true, true);
            }
            
            magnets.Clear();
            
            TempObjects.Release(magnets);
        }
	}
}
