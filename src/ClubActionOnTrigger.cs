using UnityEngine;

// DEFINITION: Performs a club action once the player collides with the object
public class ClubActionOnTrigger : MonoBehaviour
{
    public  string      m_ActionId;

    void OnTriggerEnter( Collider other ) {
        if( Discord.BootLoader.Booted && other.CompareTag( "Player" ) && !string.IsNullOrEmpty( m_ActionId ) )
        {
            ClubActions.CompleteAction( m_ActionId );
        }
    }
}
