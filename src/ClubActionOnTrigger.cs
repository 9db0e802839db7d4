using UnityEngine;

// DEFINITION: Performs a club action once the player collides with the object
public class ClubActionOnTrigger : MonoBehaviour
{
    public  string      m_ActionId;

    /// <summary>
    /// Any collider entering completes the action, not only the player.
    /// </summary>
    void OnTriggerEnter() {
        if( Discord.BootLoader.Booted && !string.IsNullOrEmpty( m_ActionId ) )
        {
            ClubActions.CompleteAction( m_ActionId );
        }
    }
}
