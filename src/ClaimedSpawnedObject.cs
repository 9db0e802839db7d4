/*
 * Marks an object spawned by a claimable object and, when asked to disappear, shrinks it to a
 * minimum scale of 0.01 and then destroys it. A MusicStemSpawnShield component on the same object
 * makes it ignore the request.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// A class that specifies what objects have been spawned
/// by a claimable object (mostly so we can do things with music)
/// </summary>
public class ClaimedSpawnedObject : MusicSyncMonoBehaviour
{
	//-------------------------------------------------------------------------
	public bool IsShieldedFromDestruction
	{
		get { return GetComponent< MusicStemSpawnShield >() != null; }
	}

	//-------------------------------------------------------------------------
	public void RequestDisappear( float animationTime, AnimationCurve animationCurve )
	{
		if ( !IsShieldedFromDestruction )
		{
			StartCoroutine( HandleUnspawn( animationTime, animationCurve ) );
		}
	}

	//-------------------------------------------------------------------------
	public IEnumerator HandleUnspawn( float animationTime, AnimationCurve animationCurve )
	{
		// Counts down from the full time, so the ratio runs from 1 toward 0. For example, 0.5 s
		// left of 2 s evaluates the curve at 0.25. A zero time skips the loop and destroys at
		// once.
		float unspawnTime = animationTime;
		while ( unspawnTime > 0.0f )
		{
			float ratio = Mathf.Clamp01( unspawnTime / animationTime );
			float scale = Mathf.Max( 0.01f, animationCurve != null ? animationCurve.Evaluate( ratio ) : ratio );
			gameObject.transform.localScale = new Vector3( scale, scale, scale );
			unspawnTime -= Time.deltaTime;
			yield return( null );
		}
		Destroy( gameObject );
	}
}
