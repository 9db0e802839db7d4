using UnityEngine;
using System.Collections;
using Discord;

/// <summary>
/// Spawns the prefab when the object is claimed, scaling it
/// in along the claim animation curve. When the object is
/// unclaimed the spawned object scales back out along the
/// unclaim animation curve, or is destroyed straight away
/// when the unclaim is forced.
/// </summary>
public class ClaimableObjectSpawner : ClaimableObject
{
	public GameObject				m_Prefab = null;
	
	private ClaimedSpawnedObject	m_SpawnedObject = null;

	public bool IsSpawned
	{
		get { return m_SpawnedObject != null; }
	}

	//-------------------------------------------------------------------------
	public override bool Claim( GameObject claimer, bool permanent )
	{
		// A refused base claim (same owner, not claimable) returns before anything is spawned,
		// and only the first owner spawns, so no duplicate prop appears.
		bool first = !IsClaimed;
		if ( !base.Claim( claimer, permanent ) )
			return false;

		if ( first )
			StartCoroutine( Spawn( m_Prefab, m_ClaimAnimationTime, m_ClaimAnimationCurve ) );

		return true;
	}

	//-------------------------------------------------------------------------
	public override bool Unclaim( GameObject claimer, bool force = false )
	{
		if ( base.Unclaim( claimer, force ) )
		{
			// Only runs when the base class accepted the unclaim and no owner is left, so a
			// rejected unclaim or a remaining owner leaves the spawned prop in place.
			if ( !IsClaimed )
				Unspawn( force );

			return true;
		}
		return false;
	}

	//-------------------------------------------------------------------------
	void Unspawn( bool force = false )
	{
		if ( IsSpawned )
		{
			if ( force )
			{
				// Forced removal destroys every spawned child, not only the tracked one, so props
				// still shrinking from earlier unclaims go too.
				var allMatching = GetComponentsInChildren< ClaimedSpawnedObject >();
				foreach ( var matching in allMatching )
				{
					matching.gameObject.CorrectDestroy();
				}
				m_SpawnedObject = null;
				
				// Remaining children are put back at the origin and shown again, undoing any
				// offset or hiding left by HandleDisable.
				foreach ( Transform child in transform )
				{
					child.localPosition = VectorUtils.zero3;
					child.gameObject.SetActive( true );
				}
			}
			else
			{
				// Hands the shrink-out to the spawned object itself; a shielded object ignores the
				// request and stays.
				m_SpawnedObject.RequestDisappear( m_UnclaimAnimationTime, m_UnclaimAnimationCurve );
			}
			// Cleared in both branches, so IsSpawned is false straight after any unspawn.
			m_SpawnedObject = null;
		}
	}

	//-------------------------------------------------------------------------
	IEnumerator HandleDisable()
	{
		float timeVal = 0.0f;
		while ( timeVal < 2.0f )
		{
			// Sinks the children from 0 to -10 over two seconds, e.g. at one second the offset is
			// -5.
			float offset = Mathf.SmoothStep( 0.0f, -10.0f, timeVal / 2.0f );
			foreach ( Transform child in transform )
			{
				child.localPosition = new Vector3( 0.0f, offset, 0.0f );
			}
			timeVal += Time.deltaTime;
			yield return( null );
		}
		foreach ( Transform child in transform )
		{
			child.gameObject.SetActive( false );
		}
	}

	//-------------------------------------------------------------------------
	IEnumerator Spawn( GameObject prefab, float animationTime, AnimationCurve animationCurve )
	{
		if ( prefab )
		{
			// Kept above zero so the prop never starts at a degenerate zero scale.
			float minScale = 0.01f;
			
			// Spawning transform to define spawn location for the prefab, and to easily clean up spawned contents.
			GameObject target	= transform.Instantiate( prefab, default( Vector3 ), default( Quaternion ) );
			target.transform.localPosition = VectorUtils.zero3;
			target.transform.localScale = new Vector3( minScale, minScale, minScale );
			target.transform.localRotation = Quaternion.identity;
			
			m_SpawnedObject = target.CheckForOrAddComponent< ClaimedSpawnedObject >( true );

			float spawnedTime = 0.0f;
			if ( Application.isPlaying )
			{
				// Stops early if an unspawn cleared m_SpawnedObject mid-animation, so a released
				// prop is not scaled back up.
				while ( m_SpawnedObject != null && spawnedTime < animationTime )
				{
					float ratio = spawnedTime / animationTime;
					float scale = Mathf.Max( minScale, animationCurve.Evaluate( ratio ) );
					target.transform.localScale = new Vector3( scale, scale, scale );
					spawnedTime += Time.deltaTime;
					yield return( null );
				}
			}
			// Snaps to full scale at the end, covering a curve that does not end at 1 and
			// edit-mode spawns that skip the animation.
			if ( m_SpawnedObject != null )
			{
				target.transform.localScale = VectorUtils.one3;
			}
		}
	}
}
