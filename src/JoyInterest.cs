/*
 * Steers where a Joy looks by setting its look-at transform and offset from two coroutines, which
 * start on enable once boot has finished. The major loop grows or shrinks a search radius toward
 * the idle or moving range. It then picks a nearby JoyInterestFocus by a weighted random draw and
 * keeps it for a few seconds, or tries again about twice a second when nothing is found. Between
 * those choices, the minor loop sometimes switches the target to the camera while the avatar's
 * body is slow, and restores the current interest on its next tick. While the Joy sleeps, it aims
 * at a far point toward the camera instead.
 */
using Discord;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JoyInterest : PlayerSpecificMonoBehaviour
{
	public GameObject m_FixedInterest;

	public float	m_DistanceScoreMultiplier	= 3.0f;

	public float	m_MovingRange				= 10.0f;
	public float	m_IdleRange					= 20.0f;

	public float	m_RangeChangeSpeed			= 1.0f;

	public float	m_MajorChangeTimeMin		= 3.0f;
	public float	m_MajorChangeTimeMax		= 5.0f;

	public float	m_MinorChangeTimeMin		= 3.0f;
	public float	m_MinorChangeTimeMax		= 5.0f;

	public float	m_RandomOffset				= 0.5f;

	public float	m_LookAtCameraChance		= 0.5f;
	public float	m_MaxLookAtCameraSpeed		= 2.0f;
	
	public LayerMask m_LayerToCheck				= new LayerMask ();

	Avatar	m_Avatar;
	Joy		m_Joy;

	/// <summary>
	/// Starts at 1 and moves toward the target range by m_RangeChangeSpeed per second. With the
	/// defaults, an idle Joy reaches 20 after about 19 seconds.
	/// </summary>
	float	m_CurrentRange						= 1.0f;

	GameObject	m_CurrentInterest				= null;
	
	/// <summary>
	/// Set once the far fixed point has been aimed at during sleep. It stops the point being placed
	/// again each tick and lets waking release only that target.
	/// </summary>
	bool	m_SleepyInterest					= false;

	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			m_Joy = GetComponent<Joy>();
			
			m_Avatar = GetComponentInParent<Avatar>();

			StartCoroutine( MajorInterests() );
			StartCoroutine( MinorInterests() );
		}
	}

	void OnDisable()
	{
		// Clearing here means that after a re-enable, the first major pass treats any found focus
		// as a change. SetInterest null-checks m_Joy because it is only fetched once boot has
		// finished.
		SetInterest( null );
	}

	void SetRandomLookatOffset()
	{
		// The vertical range is 0 to m_RandomOffset, so the look point never drops below the
		// target, while x and z vary both ways.
		m_Joy.m_LookAtOffset = new Vector3(	Random.Range( -m_RandomOffset,  m_RandomOffset ), 
											Random.Range(				0,  m_RandomOffset ), 
											Random.Range( -m_RandomOffset,  m_RandomOffset ) );

	}

	GameObject GetCamera()
	{
		PlayerSession p = m_Joy.Player;
		if (p)
		{
			GameView v = p.GetView();
			if (v)
			{
				return v.CamManager.ReferenceCamera.gameObject;
			}
		}

		return null;
	}

	GameObject LookAtCamera()
	{
		GameObject gObj = null;

		gObj = GetCamera();

		if (gObj != null)
		{
			m_Joy.m_LookAtTransform = gObj.transform;
			m_Joy.m_LookAtOffset = VectorUtils.zero3;
		}

		return gObj;
	}

	IEnumerator MinorInterests()
	{
		// Holds the camera set on the previous tick. When it is non-null, the next awake tick
		// restores m_CurrentInterest, so a glance at the camera lasts one minor interval (3 to 5
		// seconds by default).
		GameObject	cameraInterestSet = null;

		for (;;)
		{
			if (m_Joy.IsAsleep)
			{
				if (!m_SleepyInterest)
				{
					GameObject gObj = GetCamera();
					if (gObj != null)
					{
						m_SleepyInterest = true;

						Vector3 v = gObj.transform.position - transform.position;
						
						// Scaling the direction to the camera by 1000 puts the point so far away
						// that the look direction barely changes while the Joy moves.
						m_FixedInterest.transform.position = transform.position + ( v * 1000.0f);
						
						m_Joy.m_LookAtTransform = m_FixedInterest.transform;
						m_Joy.m_LookAtOffset = VectorUtils.zero3;
					}
				}
				
			}
			else
			{
				if (m_SleepyInterest)
				{
					m_SleepyInterest = false;
					
					// The look-at is cleared only if the fixed point is still the target, so a
					// target set elsewhere in the meantime survives waking.
					if (m_Joy.m_LookAtTransform == m_FixedInterest.transform)
					{
						m_Joy.m_LookAtTransform = null;
					}
				}
				
				if (cameraInterestSet != null)
				{
					SetInterest( m_CurrentInterest );

					cameraInterestSet = null;
				}
				else if (m_Avatar && m_Avatar.Body)
				{
					float f = m_Avatar.Body.velocity.sqrMagnitude;
					
					// Compares squared speed with the squared limit to avoid a square root. With
					// the default of 2, speed must be at most 2 (sqrMagnitude 4 or less), and the
					// draw then succeeds half the time.
					if (f <= (m_MaxLookAtCameraSpeed * m_MaxLookAtCameraSpeed) &&
					    Random.Range(0, 1.0f) < m_LookAtCameraChance)
					{
						SetRandomLookatOffset();
						
						// LookAtCamera returns null when no camera is found, so nothing is
						// restored next tick and the glance may be tried again.
						cameraInterestSet = LookAtCamera();
					}
				}
			}
			
			yield return YieldUtils.Seconds( Random.Range( m_MinorChangeTimeMin, m_MinorChangeTimeMax ) );
		}
	}
	
	void SetInterest( GameObject interest )
	{
		m_CurrentInterest = interest;
		
		if (m_Joy != null)
		{
			if (interest != null)
				m_Joy.m_LookAtTransform = interest.transform;
			else
				m_Joy.m_LookAtTransform = null;
			
			// Each change of interest also draws a new look offset.
			SetRandomLookatOffset();
		}
	}

	GameObject ChooseInterest()
	{
		// First, check for objects that would have a max score.
		// If we find one of those, it will be our interest.

		int		numHits						= 0;

		// The radius is the eased m_CurrentRange, so a moving Joy searches a smaller sphere than
		// an idle one.
		Collider[] hits						= PhysicsUtils.OverlapSphereNonAlloc(transform.position, m_CurrentRange, m_LayerToCheck, QueryTriggerInteraction.Collide, out numHits);

		// The pooled list is cleared and released on every return path.
		List<JoyInterestFocus> potential	= TempObjects.Get< List<JoyInterestFocus> >();

		for (int i=0; i<numHits; i++)
		{
			JoyInterestFocus interest = hits[i].GetComponent<JoyInterestFocus>();
			if (interest)
			{
				// A multiplier of zero ends the search at once with that focus, ignoring every
				// other hit.
				if (interest.m_ScoreMultiplier == 0)
				{
					// Highest priority!

					potential.Clear();
					TempObjects.Release(potential);

					return interest.gameObject;
				}
				
				potential.Add( interest );
			}
		}

		int		count = potential.Count;

		if (count > 0)
		{
			List<float> scores	= TempObjects.Get<List<float>>();

			// Calculate stats

			float maxDistance		= 0;
			float minDistance		= float.MaxValue;

			for (int i=0; i<count; i++)
			{
				float distance = Vector3.Distance( potential[i].transform.position, transform.position );

				// Each raw score is distance times the focus's multiplier. A lower score ends up
				// more likely once it is inverted below.
				scores.Add (distance * potential[i].m_ScoreMultiplier );

				minDistance = Mathf.Min( minDistance, distance );
				maxDistance = Mathf.Max( maxDistance, distance );
			}

			// Normalise...

			float total = 0;
			for (int i=0; i<count; i++)
			{
				// Take distance from maxDistance and add minDistance to get score value adjustad for distance...

				scores[i] = maxDistance - scores[i] + minDistance;
				total += scores[i];
			}

			// Normalise probabilities

			for (int i=0; i<count; i++)
			{
				scores[i] /= total;
			}

			float		r = Random.Range (0, 1.0f);
			int			mostProbable = 0;
			float		cum = scores[0];
			
			// Walks the cumulative sums and moves to the next focus while r is at or past the
			// running total. With 0.75 and 0.25, r = 0.8 picks index 1 and r = 0.5 keeps index 0.
			for (int i=1; i<count; i++)
			{
				if (r >= cum)
				{
					mostProbable = i;
					cum += scores[i];
				}
				else
				{
					break;
				}
			}

			GameObject chosen = potential[mostProbable].gameObject;

			potential.Clear();
			TempObjects.Release( potential );

			scores.Clear();
			TempObjects.Release( scores );

			return chosen;
		}

		potential.Clear();
		TempObjects.Release( potential );

		return null;
	}

	// If we're moving, reduce range...
	void UpdateTriggerRadius( float deltaTime )
	{
		float targetRange = m_Joy.IsIdle ? m_IdleRange : m_MovingRange; 

		m_CurrentRange = Mathf.MoveTowards( m_CurrentRange, targetRange, m_RangeChangeSpeed * deltaTime );
	}

	IEnumerator MajorInterests()
	{
		// Time since the previous pass is measured from Time.time because the wait between passes
		// varies.
		float lastUpdate = Time.time;

		for (;;)
		{
			float thisUpdate = Time.time;
			
			UpdateTriggerRadius( thisUpdate - lastUpdate );

			lastUpdate = thisUpdate;

			if (!m_Joy.IsAsleep)
			{
				GameObject interest = ChooseInterest();
				
				// SetInterest is called only on a change, so picking the same focus again does not
				// draw a new offset.
				if (m_CurrentInterest != interest)
				{
					SetInterest( interest );
				}
			}
			else
			{
				// While asleep, the interest is forgotten without touching the look-at, which the
				// minor loop controls during sleep. After waking, any found focus counts as a
				// change.
				m_CurrentInterest = null;
			}

			if (m_CurrentInterest)
			{
				yield return YieldUtils.Seconds( Random.Range( m_MajorChangeTimeMin, m_MajorChangeTimeMax ) );
			}
			else
			{
				// When nothing is held, a short wait lets a focus coming into range be picked up
				// quickly.
				yield return YieldUtils.Seconds( Random.Range( 0.4f, 0.5f ) );
			}
		}
	}
}
