using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

// DEFINITION: Performs a club action once the player has gained a set of statuses
public class ClubActionOnStatus : PlayerSpecificMonoBehaviour
{
    //PUBLIC FIELDS
    public  string              m_ActionId;
    public  List<string>        m_Statuses  = new List<string>();
    //PRIVATE FIELDS
    // List of links to check against
    private Stack<string>       m_StatusesToCheck = new Stack<string>();

    private void OnEnable()
    {
        // Start evaluating
        if( BootLoader.Booted )
        {
            StartCoroutine( ClubActionOnStatus_LazyEvaluation() );
        }
    }

    // EFFECT: Evaluates repeatedly to see if we need to finish an action
    private IEnumerator ClubActionOnStatus_LazyEvaluation()
    {
        // Fill up the stack
        int lim = m_Statuses.Count;
        for( int i = 0; i < lim; ++i )
        {
            m_StatusesToCheck.Push( m_Statuses[i] );
        }

        // Keep checking each one off
        while( m_StatusesToCheck.Count > 0 )
        {
            // Statuses are checked one at a time from the top; later ones wait until the top one
            // is held.
            if( Player != null && Player.Data.HasStatus( m_StatusesToCheck.Peek() ) )
            {
                m_StatusesToCheck.Pop();
            }

            // Polls at a spaced interval instead of every frame.
            yield return YieldUtils.Seconds( 0.4f, 0.5f );
        }

        // Now complete the action
        if( !string.IsNullOrEmpty( m_ActionId ) )
        {
            ClubActions.CompleteAction( m_ActionId );
        }
    }
}
