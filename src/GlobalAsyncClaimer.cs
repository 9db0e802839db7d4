/*
 * On each "LevelLoaded" event, gathers claimable objects whose colliders lie within
 * m_MaximumRadius of this object on m_LayerMask. It then claims every one not yet claimed,
 * permanently and for this object. A successful claim raises an event, and listening stops when
 * the object is disabled.
 */
#pragma warning disable 219
using UnityEngine;
using System.Collections.Generic;
using Discord;

//-------------------------------------------------------------------------
public class GlobalAsyncClaimer : MonoBehaviour
{
	public LayerMask		m_LayerMask = default( LayerMask );
	public float			m_MaximumRadius = 200.0f;

	List< ClaimableObject >	m_ClaimableObjects = new List<ClaimableObject>();

	GameEvent				m_StartClaiming = new GameEvent();
	GameEvent				m_ClaimedObject = new GameEvent();

	//-------------------------------------------------------------------------
	void OnEnable()
	{
		// Without a completed boot no listener is registered, so level loads never trigger
		// claiming.
		if ( BootLoader.Booted )
		{
			GameFlow.ListenForEvent( "LevelLoaded", this, OnLevelLoadedEvent );
		}
	}

	//-------------------------------------------------------------------------
	void OnLevelLoadedEvent( Object context )
	{
		FindClaimableObjects();
		ClaimAll();
	}

	//-------------------------------------------------------------------------
	void FindClaimableObjects()
	{
		// Stops running coroutines and signals the start event before the list is rebuilt, so
		// objects found for an earlier level do not carry over.
		StopAllCoroutines();
		m_StartClaiming.Signal();
		m_ClaimableObjects.Clear();

		int numColliders;
		var allColliders = PhysicsUtils.OverlapSphereNonAlloc(
			transform.position,
			m_MaximumRadius,
			m_LayerMask.value,
			QueryTriggerInteraction.Ignore,
			out numColliders );
		for ( int i = 0; i < numColliders; ++i )
		{
			var claimable = allColliders[i].GetComponent< ClaimableObject >();
			// CanBeClaimed(true) drops objects that refuse a permanent claim before they reach
			// ClaimAll.
			if ( claimable != null && claimable.CanBeClaimed( true ) )
			{
				m_ClaimableObjects.Add( claimable );
			}
		}
	}

	//-------------------------------------------------------------------------
	void ClaimAll()
	{
		int numObjects = m_ClaimableObjects.Count;
		for ( int i = 0; i < numObjects; ++i )
		{
			// Already owned objects are skipped, and a refused Claim raises no event.
			if ( !m_ClaimableObjects[i].IsClaimed &&
				m_ClaimableObjects[i].Claim( gameObject, true ) )
			{
				m_ClaimedObject.Signal();
			}
		}
	}

	//-------------------------------------------------------------------------
	void OnDisable()
	{
		GameFlow.StopListening( this );
	}
}
