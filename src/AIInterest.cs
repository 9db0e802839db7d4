/*
 * Keeps a shared, lock-guarded table of points of interest for AI searches. Each enabled
 * AIInterest claims a slot through Register, and a coroutine then copies its position, rotation,
 * tag, value and squared radius into that slot at randomised intervals. OnDisable frees the slot
 * through Release. The static Find methods pack their arguments into an AIFindParams and hand one
 * of four scan functions to ThreadHandler. Each scan reads the table up to s_LimitSlot, skips free
 * slots and reports the chosen AIInterest, or null, through the callback.
 */
using UnityEngine;
using System.Collections;
using Discord;

public delegate void AIInterestDelegate(AIInterest who);

/// <summary>
/// One row of the shared table. slot holds its own index while in use and -1 when free. interest is
/// held through a weak reference, which the scans turn back into the AIInterest they report.
/// </summary>
public class AIInterestLocation : DListNode<AIInterestLocation>
{
	public Vector3 position;
	public Quaternion rotation;	
	public string tag;
	public int value;
	public float radiusSq;
	public int slot = -1;
	public System.WeakReference interest;
}

public class AIInterest : MonoBehaviour 
{
	public int m_Value = 1;

	public float m_Radius = 30.0f;

	/// <summary>
	/// Used as a rate: the wait between refreshes is 1 divided by this value, times a random
	/// factor, so the default 0.25 gives a base of 4 seconds.
	/// </summary>
	public float m_StateUpdateRateSec = 0.25f;

	/// <summary>
	/// Grows by doubling and is indexed by slot number. Cells are null until first claimed and set
	/// back to null on release.
	/// </summary>
	private static AIInterestLocation[] s_AllInterests;

	private AIInterestLocation m_StateData;

	public StringSet m_Info;

	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			// The random source is static, so it is created once, by the first instance enabled
			// after boot, and then shared by all.
			if (s_RandSrc == null)
			{
				s_RandSrc = new SeedRandom("98237492374");
			}

			// Register returns null if this instance already holds state data; the coroutine then
			// skips every write.
			m_StateData = Register(this);

			StartCoroutine(OccasionalUpdate());
		}
	}

	void OnDisable()
	{
		ThreadHandler.RemoveThreadCalls(this);

		// Releasing hides this object from the scans. The next OnEnable claims a fresh slot.
		Release(this);
	}

	IEnumerator OccasionalUpdate()
	{
		bool running = true;

		while (running)
		{
			// we want to smear the updates over a second
			float random_offset = s_RandSrc.value + 0.5f;
			// The wait is (1 / m_StateUpdateRateSec) × (random value + 0.5); with the default 0.25
			// and a random value of 0.5 that is 4 × 1.0 = 4 seconds. Data is written only after
			// the first wait, and a newly created entry has value 0, so the scans skip it until
			// then.
			yield return (1.0f / m_StateUpdateRateSec * random_offset).Seconds();

			if (m_StateData != null)
			{
				m_StateData.position = transform.position;
				m_StateData.rotation = transform.rotation;
				// The tag is only rewritten when the cached one is empty or no longer matches the
				// object's tag.
				if (string.IsNullOrEmpty(m_StateData.tag) || !gameObject.CompareTag(m_StateData.tag))
				{
					m_StateData.tag = gameObject.tag;
				}
				m_StateData.value = m_Value;
				// Stored squared so that the scans can compare squared distances directly; the
				// default 30 gives 900.
				m_StateData.radiusSq = m_Radius * m_Radius;
			}
		}
	}

	/// <summary>
	/// Carries a request into the scan job as its context. m_ExpectedTag is read only by the two
	/// tagged scans.
	/// </summary>
	public class AIFindParams : UnityEngine.Object
	{
		public AIInterestDelegate m_CallOnDone;

		public Vector3 m_Position;

		public string m_ExpectedTag;

		public float m_DistanceLimit;
	}

	/// <summary>
	/// Nearest match. A slot qualifies when it is in use, has a value above 0, and its squared
	/// distance fits within both its own squared radius and the best so far. The strict &lt; keeps
	/// the earlier index on a tie.
	/// </summary>
	static void ThreadFindInstance(JobInterface job)
	{
		AIFindParams findParams = job.Context as AIFindParams;

		Vector3 source = findParams.m_Position;
		AIInterest retval = null;

		// Starts at the squared search limit and shrinks to each accepted distance. Example: a
		// limit of 100 gives 10000. An interest 20 away with radius 30 has 400 ≤ 900 and 400 <
		// 10000, so it is taken, and later candidates must beat 400.
		float maxDist = findParams.m_DistanceLimit * findParams.m_DistanceLimit;

		AIInterestLocation found = null;
		// The limit is read once, so slots claimed after this read are not seen by this scan.
		int limit = s_LimitSlot;
		if (s_AllInterests != null)
		{
			for (int idx = 0; idx <= limit; idx++)
			{
				AIInterestLocation test = s_AllInterests[idx];
				if (test != null && test.slot >= 0)
				{
					if (test.value > 0)
					{
						float dist = (test.position - source).sqrMagnitude;
						if (dist <= test.radiusSq && dist < maxDist)
						{
							maxDist = dist;
							found = test;
						}
					}
				}
			}
		}

		if (found != null)
		{
			// The AIInterest comes back through the weak reference. When nothing qualified, the
			// callback receives null.
			retval = found.interest.Target as AIInterest;
		}

		findParams.m_CallOnDone(retval);
	}

	/// <summary>
	/// Same as the nearest scan, with the extra rule that the stored tag must equal m_ExpectedTag
	/// exactly.
	/// </summary>
	static void ThreadFindTaggedInstance(JobInterface job)
	{
		AIFindParams findParams = job.Context as AIFindParams;

		Vector3 source = findParams.m_Position;
		AIInterest retval = null;

		float maxDist = findParams.m_DistanceLimit * findParams.m_DistanceLimit;

		AIInterestLocation found = null;
		int limit = s_LimitSlot;
		if (s_AllInterests != null)
		{
			for (int idx = 0; idx <= limit; idx++)
			{
				AIInterestLocation test = s_AllInterests[idx];
				if (test != null && test.slot >= 0)
				{
					if (test.value > 0 && test.tag.Equals(findParams.m_ExpectedTag))
					{
						float dist = (test.position - source).sqrMagnitude;
						if (dist <= test.radiusSq && dist < maxDist)
						{
							maxDist = dist;
							found = test;
						}
					}
				}
			}
		}

		if (found != null)
		{
			retval = found.interest.Target as AIInterest;
		}

		findParams.m_CallOnDone(retval);
	}

	/// <summary>
	/// Highest value within range. maxVal starts at 0, so only positive values count, and a
	/// candidate must have a strictly greater value than the best so far. maxDist is never lowered
	/// here, so distance only has to fit the search limit and the interest's own radius. Among
	/// equal values, the first in slot order wins.
	/// </summary>
	static void ThreadFindHighValueInstance(JobInterface job)
	{
		AIFindParams findParams = job.Context as AIFindParams;

		Vector3 source = findParams.m_Position;
		AIInterest retval = null;

		float maxDist = findParams.m_DistanceLimit * findParams.m_DistanceLimit;

		int maxVal = 0;

		AIInterestLocation found = null;
		int limit = s_LimitSlot;
		if (s_AllInterests != null)
		{
			for (int idx = 0; idx <= limit; idx++)
			{
				AIInterestLocation test = s_AllInterests[idx];
				if (test != null && test.slot >= 0)
				{
					if (test.value > maxVal)
					{
						float dist = (test.position - source).sqrMagnitude;
						if (dist <= test.radiusSq && dist < maxDist)
						{
							maxVal = test.value;
							found = test;
						}
					}
				}
			}
		}

		if (found != null)
		{
			retval = found.interest.Target as AIInterest;
		}

		findParams.m_CallOnDone(retval);
	}

	/// <summary>
	/// The highest-value scan, restricted to entries whose tag equals m_ExpectedTag.
	/// </summary>
	static void ThreadFindHighValueTaggedInstance(JobInterface job)
	{
		AIFindParams findParams = job.Context as AIFindParams;

		Vector3 source = findParams.m_Position;
		AIInterest retval = null;

		float maxDist = findParams.m_DistanceLimit * findParams.m_DistanceLimit;

		int maxVal = 0;

		AIInterestLocation found = null;
		int limit = s_LimitSlot;
		if (s_AllInterests != null)
		{
			for (int idx = 0; idx <= limit; idx++)
			{
				AIInterestLocation test = s_AllInterests[idx];
				if (test != null && test.slot >= 0)
				{
					if (test.value > maxVal && test.tag.Equals(findParams.m_ExpectedTag))
					{
						float dist = (test.position - source).sqrMagnitude;
						if (dist <= test.radiusSq && dist < maxDist)
						{
							maxVal = test.value;
							found = test;
						}
					}
				}
			}
		}

		if (found != null)
		{
			retval = found.interest.Target as AIInterest;
		}

		findParams.m_CallOnDone(retval);
	}



	/// <summary>
	/// The result arrives later through callWhenDone, not as a return value; distanceLimit is in
	/// world units and is squared inside the scan.
	/// </summary>
	public static void FindNearest(MonoBehaviour caller, Vector3 test, AIInterestDelegate callWhenDone, float distanceLimit = 100f)
	{
		AIFindParams findParams = new AIFindParams();
		findParams.m_CallOnDone = callWhenDone;
		findParams.m_Position = test;
		findParams.m_DistanceLimit = distanceLimit;

		ThreadHandler.CallOnceOnLongThread(ThreadFindInstance, caller, findParams);
	}

	public static void FindNearestWithTag(MonoBehaviour caller, Vector3 test, string tag, AIInterestDelegate callWhenDone, float distanceLimit = 100f)
	{
		AIFindParams findParams = new AIFindParams();
		findParams.m_CallOnDone = callWhenDone;
		findParams.m_Position = test;
		findParams.m_ExpectedTag = tag;
		findParams.m_DistanceLimit = distanceLimit;

		ThreadHandler.CallOnceOnLongThread(ThreadFindTaggedInstance, caller, findParams);
	}

	/// <summary>
	/// Queues the highest-value scan, which filters by value and distance only.
	/// </summary>
	public static void FindHighestValue(MonoBehaviour caller, Vector3 test, string tag, AIInterestDelegate callWhenDone, float distanceLimit = 100f)
	{
		AIFindParams findParams = new AIFindParams();
		findParams.m_CallOnDone = callWhenDone;
		findParams.m_Position = test;
		findParams.m_DistanceLimit = distanceLimit;

		ThreadHandler.CallOnceOnLongThread(ThreadFindHighValueInstance, caller, findParams);
	}

	public static void FindHighestValueWithTag(MonoBehaviour caller, Vector3 test, string tag, AIInterestDelegate callWhenDone, float distanceLimit = 100f)
	{
		AIFindParams findParams = new AIFindParams();
		findParams.m_CallOnDone = callWhenDone;
		findParams.m_Position = test;
		findParams.m_ExpectedTag = tag;
		findParams.m_DistanceLimit = distanceLimit;

		ThreadHandler.CallOnceOnLongThread(ThreadFindHighValueTaggedInstance, caller, findParams);
	}


	// Indices for the above 
	private static Object s_Lock = new Object();

	/// <summary>
	/// s_NextSlot is where the next probe starts, and s_UsedSlots counts claimed slots and drives
	/// growth. s_LimitSlot is the highest slot index claimed so far; it bounds the scans and is
	/// never lowered.
	/// </summary>
	private static int s_NextSlot = 0;
	private static int s_UsedSlots = 0;
	private static int s_LimitSlot = 0;

	private static SeedRandom s_RandSrc;

	/// <summary>
	/// Claims a slot under s_Lock and returns its entry, or returns null when the instance already
	/// has state data.
	/// </summary>
	private static AIInterestLocation Register(AIInterest interest)
	{
		if (interest.m_StateData == null)
		{
			lock (s_Lock)
			{
				if (s_AllInterests == null)
				{
					// The first registration makes a table of length 2.
					s_AllInterests = new AIInterestLocation[2];
				}
				else if (s_UsedSlots >= s_AllInterests.Length * 2 / 3)
				{
					// resize the array to expand it
					int oldsize = s_AllInterests.Length;
					// Growth happens once the used slots reach two thirds of the length, in
					// integer maths: length 2 grows to 4 at 1 used slot, and length 4 grows to 8
					// at 2. Entries keep their indices, so stored slot numbers stay valid.
					int newsize = oldsize * 2;
					AIInterestLocation[] resizearr = new AIInterestLocation[newsize];
					for (int idx = 0; idx < oldsize; idx++)
					{
						resizearr[idx] = s_AllInterests[idx];
					}
					s_AllInterests = resizearr;
				}

				int loopcount = s_AllInterests.Length;
				for (int idx = 0; idx < loopcount; idx++)
				{
					// Probing starts at s_NextSlot and wraps with modulo; e.g. length 4 with
					// s_NextSlot 3 tries 3, 0, 1, 2. A null cell gets a fresh entry, and an
					// existing entry is reused only if its slot is negative.
					int testidx = (idx + s_NextSlot) % loopcount;

					bool issuitable = false;

					if (s_AllInterests[testidx] == null)
					{
						s_AllInterests[testidx] = new AIInterestLocation();
						issuitable = true;
					}
					else if (s_AllInterests[testidx].slot < 0)
					{
						issuitable = true;
					}

					if (issuitable)
					{
						s_NextSlot = testidx;

						s_AllInterests[testidx].slot = testidx;

						s_AllInterests[testidx].interest = new System.WeakReference(interest, false);

						++s_UsedSlots;

						// Keeps the scans' upper bound covering every claimed index.
						s_LimitSlot = Mathf.Max(testidx, s_LimitSlot);

						return s_AllInterests[testidx];
					}
				}
			}
		}
		return null;
	}

	public static void DrawAllInterests()
	{
	}

	/// <summary>
	/// Frees the instance's slot. s_NextSlot and s_LimitSlot are left unchanged, so a later
	/// Register can fill the hole and the scans still read up to the old limit.
	/// </summary>
	private static void Release(AIInterest interest)
	{
		if (interest != null)
		{
			AIInterestLocation data = interest.m_StateData;
			if (data != null)
			{
				if (s_AllInterests != null && data.slot >= 0)
				{
					// The entry's link to the behaviour is cleared and the cell emptied, so the
					// scans skip it; slot -1 marks the entry itself as free.
					s_AllInterests[data.slot].interest = new System.WeakReference(null, false);
					s_AllInterests[data.slot] = null;
					data.slot = -1;

					--s_UsedSlots;
				}
			}
			// Cleared even when no slot was held, so that the next OnEnable can register again.
			interest.m_StateData = null;
		}
	}
}
