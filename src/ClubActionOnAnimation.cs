/*
 * Completes the club action with the given id, only once booted and only for a non-empty id.
 */
using UnityEngine;

public class ClubActionOnAnimation : MonoBehaviour
{
    private void TriggerCompleteAction( string actionId )
    {
        if( Discord.BootLoader.Booted && !string.IsNullOrEmpty( actionId ) )
        {
            ClubActions.CompleteAction( actionId );
        }
    }
}
