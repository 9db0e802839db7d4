/*
 * Runs a bubble simulation once per physics step. Requests to add or remove bubbles, attractors,
 * wind volumes, explosions and pulses are queued and only applied inside a step. Each bubble then
 * gets attraction, wind, explosion and pulse forces, and overlapping bubble pairs get collision
 * impulses. FixedUpdate and PostPhysics alternate through a two-value state. In parallel mode
 * PostPhysics syncs the previous jobs, applies list changes and pre-physics updates, then chains
 * broadphase, pair processing and impulse summation as background jobs; FixedUpdate syncs again,
 * applies the summed impulses and launches per-bubble processing. LateUpdate uses a flag computed
 * in ProcessBubble to push bubble meshes away from the camera.
 */
using System.Collections.Generic;
using System.Threading;
using Discord;
using UnityEngine;

public class BubbleManager : MonoBehaviour
{
	/// <summary>
	/// FixedUpdate sets needsPostPhysics and PostPhysics sets needsPrePhysics, so PostPhysics does
	/// its work at most once between two FixedUpdate calls.
	/// </summary>
	private enum State
	{
		needsPostPhysics = 0,
		needsPrePhysics = 1
	}

	/// <summary>
	/// Cached by the Instance getter; the static properties below read this field directly and so
	/// return null or zero without searching the scene.
	/// </summary>
	private static BubbleManager s_Instance;

	public static bool m_OverrideBuoyancyDrag;

	/// <summary>
	/// Starts far in the past so the first AddPulse always passes the cooldown, e.g. Time.time 0
	/// &gt; -1000 + 1.
	/// </summary>
	private static float m_LastPulseTime = -1000f;

	private ThreadManager m_ThreadManager;

	private BroadphaseData m_BroadphaseData;

	private Vector3 m_CurrentCameraPosition;

	/// <summary>
	/// These delegates are created once in Start so each BeginProcess or Process call reuses them
	/// rather than allocating a new delegate from a method group every step.
	/// </summary>
	private ThreadManager.processFunc m_ProcessCollisionPairFunc;

	private ThreadManager.processFunc m_ApplyPairImpulsesFunc;

	private ThreadManager.processFunc m_ProcessBubbleFunc;

	private ThreadManager.processFunc m_FillOverlapListThreadedFunc;

	private ThreadManager.finalizeFunc m_RunProcessOverlapsFunc;

	private ThreadManager.finalizeFunc m_RunApplyPairImpulseFunc;

	/// <summary>
	/// Defaults to needsPostPhysics (value 0).
	/// </summary>
	private State m_CurrentState;

	private float m_HasAttractorsTime;

	private float m_NoAttractorsTime;

	public bool m_UseImpulse;

	public float m_Friction;

	/// <summary>
	/// Seconds of boosted attraction left; FixedUpdate counts it down, and a negative value makes
	/// the next step restore both multipliers to 1.
	/// </summary>
	private float m_ExtraAttractionTime;

	private List<BubbleInstance> m_Bubbles = new List<BubbleInstance>();

	private List<Bubble> m_BubblesToAdd = new List<Bubble>();

	private List<Bubble> m_BubblesToRemove = new List<Bubble>();

	private List<AttractorInstance> m_Attractors = new List<AttractorInstance>();

	private List<BubbleAttractor> m_AttractorsToAdd = new List<BubbleAttractor>();

	private List<BubbleAttractor> m_AttractorsToRemove = new List<BubbleAttractor>();

	/// <summary>
	/// Attractors in ascending HierarchyIndex order, rebuilt whenever the attractor list changes;
	/// UpdateAttractorVolumes walks it both ways.
	/// </summary>
	private BubbleAttractor[] m_SortedAttractors = new BubbleAttractor[0];

	private List<WindVolume> m_Wind = new List<WindVolume>();

	private List<WindVolume> m_WindToAdd = new List<WindVolume>();

	private List<WindVolume> m_WindToRemove = new List<WindVolume>();

	/// <summary>
	/// Explosions live for one step only: AddAndRemoveExplosions clears this list before moving
	/// queued ones in.
	/// </summary>
	private List<ExplosionInstance> m_Explosions = new List<ExplosionInstance>();

	private List<ExplosionInstance> m_ExplosionsToAdd = new List<ExplosionInstance>();

	private List<PulseInstance> m_Pulses = new List<PulseInstance>();

	private List<PulseInstance> m_PulsesToAdd = new List<PulseInstance>();

	private List<PulseInstance> m_PulsesToRemove = new List<PulseInstance>();

	/// <summary>
	/// Used directly as the camera push-out size in LateUpdate and doubled in ProcessBubble to
	/// decide which bubbles LateUpdate examines.
	/// </summary>
	public float m_CullDistance = 0.7f;

	public bool m_RunParallel = true;

	public float m_SeparationSpeed = 0.1f;

	public float m_Restitution = 0.1f;

	public bool m_UseForce = true;

	/// <summary>
	/// Multiplier on a pair's average radius where the soft repulsion force starts; it also widens
	/// the broadphase intervals when m_UseForce is set.
	/// </summary>
	public float m_ExternalRadius = 1.2f;

	/// <summary>
	/// Multiplier on a pair's average radius where the soft force reaches m_MaxForce.
	/// </summary>
	public float m_InternalRadius = 0.8f;

	public float m_MaxForce = 0.4f;

	public float m_ForceFriction = 0.2f;

	public float m_PulseCooldownTime = 1f;

	public bool m_DoWind = true;

	public bool m_DoAttraction = true;

	public bool m_DoCollision = true;

	private float m_ExtraAttractionMultiplier = 1f;

	private float m_ExtraAttractionDistanceMultiplier = 1f;

	public float m_BaseExtraAttractionTime = 3f;

	public float m_BaseExtraAttractionMultiplier = 10f;

	public float m_BaseExtraAttractionDistanceMultiplier = 0.1f;

	public bool m_UseThreadedCulling = true;

	public static List<BubbleInstance> Bubbles => (bool)s_Instance ? s_Instance.m_Bubbles : null;

	public static List<AttractorInstance> Attractors => (bool)s_Instance ? s_Instance.m_Attractors : null;

	public static float HasAttractorsTime => (bool)s_Instance ? s_Instance.m_HasAttractorsTime : 0f;

	public static float NoAttractorsTime => (bool)s_Instance ? s_Instance.m_NoAttractorsTime : 0f;

	/// <summary>
	/// Unlike the properties above, this goes through Instance and so may search the scene.
	/// </summary>
	public static bool Exists => Instance != null;

	public static BubbleManager Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = Object.FindObjectOfType<BubbleManager>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Orders attractors by ascending HierarchyIndex.
	/// </summary>
	private static int CompareAttractors(BubbleAttractor x, BubbleAttractor y)
	{
		if (x.HierarchyIndex() > y.HierarchyIndex())
		{
			return 1;
		}
		if (x.HierarchyIndex() == y.HierarchyIndex())
		{
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// Root attractors renumber their children from 0 before sorting so the indices compared by
	/// CompareAttractors are current. A manager must exist, since Instance is dereferenced without
	/// a check; with no attractors the result is an empty array.
	/// </summary>
	public static void InitialiseSortedAttractorList()
	{
		BubbleManager bubbleManager = Instance;
		int count = bubbleManager.m_Attractors.Count;
		bubbleManager.m_SortedAttractors = new BubbleAttractor[count];
		for (int i = 0; i < count; i++)
		{
			BubbleAttractor attractor = bubbleManager.m_Attractors[i].m_Attractor;
			if (attractor.IsRootAttractor())
			{
				attractor.NumberChildren(0);
			}
			bubbleManager.m_SortedAttractors[i] = attractor;
		}
		System.Array.Sort(bubbleManager.m_SortedAttractors, CompareAttractors);
	}

	/// <summary>
	/// FixedUpdate and PostPhysics use m_ThreadManager without a null check, so a ThreadManager
	/// must be present in the scene.
	/// </summary>
	private void Start()
	{
		m_ThreadManager = Object.FindObjectOfType<ThreadManager>();
		m_ProcessCollisionPairFunc = ProcessCollisionPair;
		m_ApplyPairImpulsesFunc = ApplyPairImpulses;
		m_ProcessBubbleFunc = ProcessBubble;
		m_FillOverlapListThreadedFunc = FillOverlapListThreaded;
		m_RunProcessOverlapsFunc = RunProcessOverlaps;
		m_RunApplyPairImpulseFunc = RunApplyPairImpulse;
	}

	/// <summary>
	/// Waits for running jobs before touching the bubbles, then returns each bubble's object to the
	/// pool. The queued add and remove lists are left as they are.
	/// </summary>
	private void OnDisable()
	{
		if ((bool)m_ThreadManager)
		{
			m_ThreadManager.SyncEnd();
		}
		int count = m_Bubbles.Count;
		for (int i = 0; i < count; i++)
		{
			BubbleInstance bubbleInstance = m_Bubbles[i];
			if (bubbleInstance != null && (bool)bubbleInstance.m_Bubble)
			{
				bubbleInstance.m_Bubble.RemoveCallback();
				ObjectPoolManager.Push(bubbleInstance.m_Bubble.gameObject);
			}
		}
		m_Bubbles.Clear();
	}

	/// <summary>
	/// Unity calls this once for each overlapping collider after the physics step; the state check
	/// in PostPhysics makes every call after the first a no-op.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		PostPhysics();
	}

	/// <summary>
	/// In sequential mode this only flips the state, since FixedUpdate does all the work itself.
	/// </summary>
	private void PostPhysics()
	{
		if (m_CurrentState != State.needsPostPhysics)
		{
			return;
		}
		if (m_RunParallel)
		{
			// Waits for the ProcessBubble jobs launched by FixedUpdate, so the attractor thread
			// data they wrote is complete before PostPhysicsUpdate runs.
			m_ThreadManager.SyncEnd();
			int count = m_Attractors.Count;
			for (int i = 0; i < count; i++)
			{
				AttractorInstance attractorInstance = m_Attractors[i];
				attractorInstance.m_Attractor.PostPhysicsUpdate(attractorInstance.m_ThreadData);
			}
			// List changes go first so newly added bubbles and attractors get their pre-physics
			// update, and the volume pass sees the current sorted attractors.
			UpdateLists();
			UpdateAttractorVolumes();
			count = m_Bubbles.Count;
			for (int j = 0; j < count; j++)
			{
				BubbleInstance bubbleInstance = m_Bubbles[j];
				bubbleInstance.m_Bubble.PrePhysicsUpdate(bubbleInstance.m_ThreadData);
			}
			count = m_Attractors.Count;
			for (int k = 0; k < count; k++)
			{
				AttractorInstance attractorInstance2 = m_Attractors[k];
				attractorInstance2.m_Attractor.PrePhysicsUpdate(attractorInstance2.m_ThreadData);
			}
			count = m_Wind.Count;
			for (int l = 0; l < count; l++)
			{
				WindVolume windVolume = m_Wind[l];
				windVolume.PrePhysicsUpdate();
			}
			// Starts the job chain and returns at once; the next FixedUpdate's SyncEnd waits for
			// it.
			RunBroadphaseThreaded();
		}
		m_CurrentState = State.needsPrePhysics;
	}

	public void LateUpdate()
	{
		if (BootLoader.Booted)
		{
			PlayInstance playInstance = BubblesGame.BubblesInstance.GetPlayInstance();
			if ((bool)playInstance && playInstance.View != null)
			{
				Camera mainCamera = playInstance.View.GetMainCamera();
				if ((bool)mainCamera)
				{
					Vector3 position = mainCamera.transform.position;
					for (int i = 0; i < m_Bubbles.Count; i++)
					{
						Bubble bubble = m_Bubbles[i].m_Bubble;
						// With threaded culling on, only bubbles that ProcessBubble flagged as
						// near the camera are examined.
						if (!m_UseThreadedCulling || m_Bubbles[i].m_ThreadData.m_CloseToCamera)
						{
							MeshRenderer meshRenderer = bubble.GetComponentInChildren<MeshRenderer>();
							if (meshRenderer != null)
							{
								// The bubble's radius is taken as half its x scale.
								float radius = 0.5f * bubble.transform.localScale.x;
								MoveAwayFromCamera(meshRenderer, position, radius, m_CullDistance);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves the renderer away from the camera when the bubble's surface lies within cameraSize of
	/// it. Penetration = cameraSize - (distance - radius); e.g. cameraSize 0.7, distance 1.0,
	/// radius 0.5 gives 0.2, so the mesh is shifted 0.2 along the camera-to-parent direction. The
	/// result is true when penetration exceeds radius, i.e. the parent's centre is closer than
	/// cameraSize. The renderer must have a parent.
	/// </summary>
	public static bool MoveAwayFromCamera(Renderer renderer, Vector3 campos, float radius, float cameraSize)
	{
		if ((bool)renderer)
		{
			Vector3 cameraToParent = renderer.transform.parent.transform.position - campos;
			float penetration = cameraSize - (cameraToParent.magnitude - radius);
			if (penetration > 0f)
			{
				Vector3 offset = cameraToParent.normalized;
				offset *= penetration;
				// The world-space offset is converted into the parent's local space, because
				// localPosition is relative to the parent.
				renderer.transform.localPosition = renderer.transform.parent.worldToLocalMatrix.MultiplyVector(offset);
			}
			else
			{
				renderer.transform.localPosition = VectorUtils.zero3;
			}
			return penetration > radius;
		}
		return false;
	}

	/// <summary>
	/// Runs PostPhysics first if no trigger call reached it after the last step. In parallel mode
	/// this applies impulses from the chain started in PostPhysics, then starts per-bubble
	/// processing in the background. In sequential mode it does the whole step in order, so
	/// impulses found this step are applied within this step.
	/// </summary>
	private void FixedUpdate()
	{
		if (!BootLoader.Booted)
		{
			return;
		}
		if (m_CurrentState == State.needsPostPhysics)
		{
			PostPhysics();
		}
		if (m_RunParallel)
		{
			// Waits for the broadphase, pair and impulse-sum chain so every bubble's summed
			// impulse is ready before it is applied.
			m_ThreadManager.SyncEnd();
			// With base time 3 and a fixed step of 0.02, the boost lasts about 150 steps; once the
			// timer drops below zero it is clamped and the multipliers return to 1.
			if (m_ExtraAttractionTime > 0f)
			{
				m_ExtraAttractionTime -= Time.fixedDeltaTime;
				m_ExtraAttractionMultiplier = m_BaseExtraAttractionMultiplier;
				m_ExtraAttractionDistanceMultiplier = m_BaseExtraAttractionDistanceMultiplier;
			}
			if (m_ExtraAttractionTime < 0f)
			{
				m_ExtraAttractionTime = 0f;
				m_ExtraAttractionMultiplier = 1f;
				m_ExtraAttractionDistanceMultiplier = 1f;
			}
			int count = m_Bubbles.Count;
			for (int i = 0; i < count; i++)
			{
				BubbleInstance bubbleInstance = m_Bubbles[i];
				bubbleInstance.m_Bubble.ApplyCollisionImpulses(bubbleInstance.m_ThreadData);
			}
			PlayInstance playInstance = BubblesGame.BubblesInstance.GetPlayInstance();
			if ((bool)playInstance && playInstance.View != null)
			{
				Camera mainCamera = playInstance.View.GetMainCamera();
				if (mainCamera != null)
				{
					m_CurrentCameraPosition = mainCamera.transform.position;
				}
			}
			// Per-bubble force work runs in the background with no follow-up job; the next
			// PostPhysics waits for it.
			m_ThreadManager.BeginProcess(m_ProcessBubbleFunc, m_Bubbles.Count, null);
		}
		else
		{
			m_ThreadManager.SyncEnd();
			if (m_ExtraAttractionTime > 0f)
			{
				m_ExtraAttractionTime -= Time.fixedDeltaTime;
				m_ExtraAttractionMultiplier = m_BaseExtraAttractionMultiplier;
				m_ExtraAttractionDistanceMultiplier = m_BaseExtraAttractionDistanceMultiplier;
			}
			if (m_ExtraAttractionTime < 0f)
			{
				m_ExtraAttractionTime = 0f;
				m_ExtraAttractionMultiplier = 1f;
				m_ExtraAttractionDistanceMultiplier = 1f;
			}
			UpdateLists();
			UpdateAttractorVolumes();
			int count2 = m_Bubbles.Count;
			for (int j = 0; j < count2; j++)
			{
				BubbleInstance bubbleInstance2 = m_Bubbles[j];
				bubbleInstance2.m_Bubble.PrePhysicsUpdate(bubbleInstance2.m_ThreadData);
			}
			count2 = m_Attractors.Count;
			for (int k = 0; k < count2; k++)
			{
				AttractorInstance attractorInstance = m_Attractors[k];
				attractorInstance.m_Attractor.PrePhysicsUpdate(attractorInstance.m_ThreadData);
			}
			count2 = m_Wind.Count;
			for (int l = 0; l < count2; l++)
			{
				WindVolume windVolume = m_Wind[l];
				windVolume.PrePhysicsUpdate();
			}
			// The broadphase data is created on first use, and is reset with the current bubble
			// count before overlaps are gathered.
			if (m_BroadphaseData == null)
			{
				m_BroadphaseData = new BroadphaseData(100);
			}
			m_BroadphaseData.Clear(m_Bubbles.Count);
			FillOverlapList();
			// Pair impulses first, then one summation per bubble, then the sums are applied,
			// matching the job chain of the parallel mode.
			m_ThreadManager.Process(m_ProcessCollisionPairFunc, m_BroadphaseData.m_Overlaps.Count, null);
			m_ThreadManager.Process(m_ApplyPairImpulsesFunc, m_Bubbles.Count, null);
			count2 = m_Bubbles.Count;
			for (int m = 0; m < count2; m++)
			{
				BubbleInstance bubbleInstance3 = m_Bubbles[m];
				bubbleInstance3.m_Bubble.ApplyCollisionImpulses(bubbleInstance3.m_ThreadData);
			}
			PlayInstance playInstance2 = BubblesGame.BubblesInstance.GetPlayInstance();
			if ((bool)playInstance2 && playInstance2.View != null)
			{
				Camera mainCamera2 = playInstance2.View.GetMainCamera();
				if (mainCamera2 != null)
				{
					m_CurrentCameraPosition = mainCamera2.transform.position;
				}
			}
			m_ThreadManager.Process(m_ProcessBubbleFunc, m_Bubbles.Count, null);
			count2 = m_Attractors.Count;
			for (int n = 0; n < count2; n++)
			{
				AttractorInstance attractorInstance2 = m_Attractors[n];
				attractorInstance2.m_Attractor.PostPhysicsUpdate(attractorInstance2.m_ThreadData);
			}
		}
		m_CurrentState = State.needsPostPhysics;
	}

	/// <summary>
	/// The overlap fill runs as a single job because it is one sweep. Its finalizer starts the pair
	/// jobs, whose count is known only once the fill is done, and that stage's finalizer starts the
	/// per-bubble impulse sums.
	/// </summary>
	private void RunBroadphaseThreaded()
	{
		if (m_BroadphaseData == null)
		{
			m_BroadphaseData = new BroadphaseData(100);
		}
		m_BroadphaseData.Clear(m_Bubbles.Count);
		m_ThreadManager.BeginProcess(m_FillOverlapListThreadedFunc, 1, m_RunProcessOverlapsFunc);
	}

	private void RunProcessOverlaps()
	{
		m_ThreadManager.BeginProcess(m_ProcessCollisionPairFunc, m_BroadphaseData.m_Overlaps.Count, m_RunApplyPairImpulseFunc);
	}

	private void RunApplyPairImpulse()
	{
		m_ThreadManager.BeginProcess(m_ApplyPairImpulsesFunc, m_Bubbles.Count, null);
	}

	/// <summary>
	/// The ascending pass updates each attractor's own and parent volumes in HierarchyIndex order,
	/// then the descending pass updates child volumes in reverse order.
	/// </summary>
	private void UpdateAttractorVolumes()
	{
		for (int i = 0; i < m_SortedAttractors.Length; i++)
		{
			m_SortedAttractors[i].UpdateVolume();
			m_SortedAttractors[i].UpdateParentVolumes();
		}
		for (int num = m_SortedAttractors.Length - 1; num >= 0; num--)
		{
			m_SortedAttractors[num].UpdateChildVolumes();
		}
	}

	/// <summary>
	/// Sums the wind from every volume at a point. The avatar flag skips volumes that do not blow
	/// avatars and is the only case that drives wind audio. Buoyancy comes back as the largest
	/// value from any buoyant volume.
	/// </summary>
	public Vector3 CalculateWind(Vector3 position, float radius, out float buoyancy, bool avatar)
	{
		Vector3 wind = VectorUtils.zero3;
		buoyancy = 0f;
		int count = m_Wind.Count;
		for (int i = 0; i < count; i++)
		{
			WindVolume windVolume = m_Wind[i];
			if (avatar && !windVolume.m_BlowAvatar)
			{
				continue;
			}
			Matrix4x4 cachedTransform = windVolume.m_CachedTransform;
			float howInside = 0f;
			Vector3 surfaceNormal = VectorUtils.zero3;
			Vector3 volumeCentre = new Vector3(cachedTransform.m03, cachedTransform.m13, cachedTransform.m23);
			float centreDistance = (position - volumeCentre).magnitude;
			// Coarse range check before the box test: reach is twice the sum of the drop-off
			// distance (or the bubble radius for buoyant volumes) and the length of the lossy
			// scale.
			float reach = windVolume.m_DropoffDistance;
			if (windVolume.m_ApplyBuoyancy)
			{
				reach = radius;
			}
			reach += windVolume.m_CachedLossyScale.magnitude;
			reach *= 2f;
			if (centreDistance < reach)
			{
				ThreadFunctions.CollideBubbleBox(position, cachedTransform, windVolume.m_CachedLossyScale, ref howInside, ref surfaceNormal);
				if (windVolume.m_ApplyBuoyancy)
				{
					if (howInside < radius)
					{
						// Buoyancy = min(1, (r - howInside) / 2r); with radius 0.5, howInside 0
						// gives 0.5 and howInside -0.5 gives 1. The wind added here is scaled by
						// the running maximum so far, not by this volume's own value.
						buoyancy = Mathf.Max(buoyancy, Mathf.Min(1f, (radius - howInside) / (2f * radius)));
						wind += cachedTransform.MultiplyVector(windVolume.m_CachedWindNormalised) * windVolume.m_CachedWindMagnitude * buoyancy;
					}
				}
				else if (howInside < windVolume.m_DropoffDistance)
				{
					// Linear drop-off, clamped at zero from inside: drop-off 2 with howInside 0.5
					// gives 0.75, and any negative howInside gives 1.
					float falloff = (windVolume.m_DropoffDistance - Mathf.Max(howInside, 0f)) / windVolume.m_DropoffDistance;
					wind += cachedTransform.MultiplyVector(windVolume.m_CachedWindNormalised) * windVolume.m_CachedWindMagnitude * falloff;
				}
			}
			else
			{
				// Out-of-range volumes get huge values so the audio checks below treat them as far
				// away.
				howInside = 100000f;
				surfaceNormal = 100000f * VectorUtils.up3;
			}
			if (!avatar)
			{
				continue;
			}
			// Within drop-off distance the wind audio plays at full level (100).
			if (howInside < windVolume.m_DropoffDistance)
			{
				if (windVolume.m_HasAudio)
				{
					windVolume.SetWindActive(true);
					windVolume.UpdateRtpc(100f);
				}
				continue;
			}
			if (!windVolume.m_HasAudio)
			{
				continue;
			}
			Vector3 windDirection = cachedTransform.MultiplyVector(windVolume.m_CachedWindNormalised);
			Vector3 offsetFromSurface = -1f * cachedTransform.MultiplyVector(surfaceNormal);
			// Distance from the surface along the wind direction; a negative value means the
			// avatar is upwind, so the audio is switched off.
			float distanceAlongWind = Vector3.Dot(offsetFromSurface, windDirection);
			if (distanceAlongWind < 0f)
			{
				windVolume.SetWindActive(false);
				continue;
			}
			// Audio plays only when the avatar's sideways distance from the wind line is within
			// drop-off distance. The level falls linearly to 0 at 10 units, e.g. 4 units gives 60.
			if ((offsetFromSurface - windDirection * distanceAlongWind).magnitude < windVolume.m_DropoffDistance)
			{
				float rtpcValue = 0f;
				if (distanceAlongWind < 10f)
				{
					rtpcValue = 100f - distanceAlongWind / 10f * 100f;
				}
				windVolume.SetWindActive(true);
				windVolume.UpdateRtpc(rtpcValue);
			}
			else
			{
				windVolume.SetWindActive(false);
			}
		}
		return wind;
	}

	/// <summary>
	/// Runs on worker threads, one call per bubble index. Picks the nearest attractor of the same
	/// genus, adds wind, explosion and, for genus 0 only, pulse forces, then calls BubbleUpdate,
	/// passing the attractor only when the bubble is in its halo.
	/// </summary>
	public void ProcessBubble(int i, int threadID)
	{
		BubbleThreadData threadData = m_Bubbles[i].m_ThreadData;
		Vector3 force = VectorUtils.zero3;
		float howFar = 10000f;
		bool haloCondition = false;
		Vector3 nearestPoint = VectorUtils.zero3;
		AttractorThreadData attractorThreadData = null;
		if (m_DoAttraction && threadData.m_Attraction > 0f)
		{
			for (int j = 0; j < m_Attractors.Count; j++)
			{
				AttractorThreadData candidate = m_Attractors[j].m_ThreadData;
				if (candidate.m_Genus != threadData.m_Genus)
				{
					continue;
				}
				float distance = 0f;
				Vector3 candidatePoint = VectorUtils.zero3;
				bool inHalo = ThreadFunctions.CompareDistance(threadData, candidate, ref distance, ref candidatePoint);
				// The first candidate is always taken, so howFar starts out as a real distance
				// rather than the 10000 placeholder.
				if (attractorThreadData == null || distance < howFar)
				{
					howFar = distance;
					attractorThreadData = candidate;
					haloCondition = inHalo;
					nearestPoint = candidatePoint;
				}
			}
			if (attractorThreadData != null)
			{
				force = ThreadFunctions.Force(threadData, attractorThreadData, haloCondition, howFar * m_ExtraAttractionDistanceMultiplier, nearestPoint);
				force *= m_ExtraAttractionMultiplier;
				if (haloCondition)
				{
					// Several worker threads can claim the same attractor, so the count is
					// incremented atomically. The float volume is added with a compare-exchange
					// loop that retries whenever another thread changed the value between the read
					// and the write.
					Interlocked.Increment(ref attractorThreadData.m_OwnedCount);
					float oldVolume;
					float newVolume;
					do
					{
						oldVolume = attractorThreadData.m_BubbleVolume;
						newVolume = oldVolume + threadData.m_Volume;
					}
					while (oldVolume != Interlocked.CompareExchange(ref attractorThreadData.m_BubbleVolume, newVolume, oldVolume));
				}
			}
		}
		Vector3 windForce = VectorUtils.zero3;
		float buoyancy = 0f;
		if (m_DoWind)
		{
			windForce = CalculateWind(threadData.m_CachedPosition, threadData.m_Radius, out buoyancy, false);
		}
		force += ExplosionForce(threadData.m_CachedPosition);
		if (threadData.m_Genus == 0)
		{
			force += PulseForce(threadData);
		}
		ThreadFunctions.BubbleUpdate(threadData, haloCondition ? attractorThreadData : null, force, windForce, buoyancy);
		Vector3 fromCamera = threadData.m_CachedPosition - m_CurrentCameraPosition;
		// Flags the bubble when its surface is within twice the cull distance of the camera, e.g.
		// 1.4 units for the default 0.7, so LateUpdate's push-out only examines those bubbles.
		float cullMargin = m_CullDistance * 2f - (fromCamera.magnitude - threadData.m_GraphicalRadius);
		threadData.m_CloseToCamera = cullMargin > 0f;
	}

	/// <summary>
	/// Checks bubble i against every other bubble and writes only into bubble i's own required
	/// impulse. Only pairs whose normal relative speed is negative get an impulse, of
	/// (m_SeparationSpeed - normalSpeed) times the reduced mass m1*m2/(m1+m2).
	/// </summary>
	public void ProcessBubbleCollision(int i, int threadID)
	{
		BubbleThreadData threadData = m_Bubbles[i].m_ThreadData;
		for (int j = 0; j < m_Bubbles.Count; j++)
		{
			if (j != i)
			{
				BubbleThreadData threadData2 = m_Bubbles[j].m_ThreadData;
				float distance;
				Vector3 normal;
				if (ThreadFunctions.CompareDistance(threadData, threadData2, out distance, out normal))
				{
					Vector3 relativeVelocity = threadData2.m_CachedVelocity - threadData.m_CachedVelocity;
					float normalSpeed = Vector3.Dot(relativeVelocity, normal);
					if (normalSpeed < 0f)
					{
						float speedChange = m_SeparationSpeed - normalSpeed;
						float impulse = speedChange * threadData.m_Mass * threadData2.m_Mass / (threadData.m_Mass + threadData2.m_Mass);
						threadData.m_RequiredImpulse += -impulse * normal;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adapts FillOverlapList to the job delegate signature; both index arguments are ignored.
	/// </summary>
	public void FillOverlapListThreaded(int i, int threadID)
	{
		FillOverlapList();
	}

	/// <summary>
	/// Builds x-axis intervals for the single-axis broadphase and copies each overlapping pair into
	/// m_Overlaps. With m_UseForce the half-width is radius times m_ExternalRadius, so pairs within
	/// soft-force range are found too; e.g. x 2, radius 0.5 and factor 1.2 give [1.4, 2.6].
	/// </summary>
	public void FillOverlapList()
	{
		SingleAxisBroadphase broadphase = m_BroadphaseData.m_Broadphase;
		int count = m_Bubbles.Count;
		if (m_UseForce)
		{
			for (int i = 0; i < count; i++)
			{
				BubbleThreadData threadData = m_Bubbles[i].m_ThreadData;
				float x = threadData.m_CachedPosition.x;
				float halfWidth = threadData.m_Radius * m_ExternalRadius;
				broadphase.AddElement(x - halfWidth, x + halfWidth, i);
			}
		}
		else
		{
			for (int j = 0; j < count; j++)
			{
				BubbleThreadData threadData2 = m_Bubbles[j].m_ThreadData;
				float x2 = threadData2.m_CachedPosition.x;
				float radius = threadData2.m_Radius;
				broadphase.AddElement(x2 - radius, x2 + radius, j);
			}
		}
		broadphase.Terminate();
		List<SingleAxisBroadphase.BPpair> overlaps = m_BroadphaseData.m_Overlaps;
		// Each query fills a fresh pair object from BroadphaseData, so pairs already stored are
		// not overwritten.
		SingleAxisBroadphase.BPpair pair = m_BroadphaseData.GetPair();
		while (broadphase.GetPair(ref pair))
		{
			overlaps.Add(pair);
			pair = m_BroadphaseData.GetPair();
		}
	}

	/// <summary>
	/// Runs on worker threads, one call per overlap index. Results go into the cell for this thread
	/// and bubble, so concurrent jobs never write the same cell; ApplyPairImpulses later sums the
	/// cells for each bubble.
	/// </summary>
	public void ProcessCollisionPair(int i, int threadID)
	{
		if (!m_DoCollision)
		{
			return;
		}
		int object1ID = m_BroadphaseData.m_Overlaps[i].m_Object1ID;
		int object2ID = m_BroadphaseData.m_Overlaps[i].m_Object2ID;
		BubbleThreadData threadData = m_Bubbles[object1ID].m_ThreadData;
		BubbleThreadData threadData2 = m_Bubbles[object2ID].m_ThreadData;
		float distance;
		Vector3 normal;
		bool touching = ThreadFunctions.CompareDistance(threadData, threadData2, out distance, out normal);
		if (m_UseImpulse && touching)
		{
			Vector3 relativeVelocity = threadData2.m_CachedVelocity - threadData.m_CachedVelocity;
			float normalSpeed = Vector3.Dot(relativeVelocity, normal);
			if (normalSpeed < 0f)
			{
				// Separation speed is the larger of the restitution bounce and the minimum
				// separation speed. With normalSpeed -1, restitution 0.1 and minimum 0.1 it is
				// 0.1, so speedChange is 1.1; with masses 1 and 1 the reduced mass is 0.5, giving
				// an impulse of 0.55.
				float separationSpeed = Mathf.Max((0f - normalSpeed) * m_Restitution, m_SeparationSpeed);
				float speedChange = separationSpeed - normalSpeed;
				float impulseMagnitude = speedChange * threadData.m_Mass * threadData2.m_Mass / (threadData.m_Mass + threadData2.m_Mass);
				Vector3 impulse = impulseMagnitude * normal;
				m_BroadphaseData.m_CollisionImpulses[threadID, object1ID] -= impulse;
				m_BroadphaseData.m_CollisionImpulses[threadID, object2ID] += impulse;
				Vector3 tangentVelocity = relativeVelocity - normal * normalSpeed;
				// Friction acts on the tangential relative velocity, scaled by half the clamped
				// friction and by each bubble's own mass.
				Vector3 frictionImpulse = tangentVelocity * (0.5f * Mathf.Clamp01(m_Friction));
				m_BroadphaseData.m_CollisionImpulses[threadID, object1ID] += frictionImpulse * threadData.m_Mass;
				m_BroadphaseData.m_CollisionImpulses[threadID, object2ID] -= frictionImpulse * threadData2.m_Mass;
			}
		}
		if (!m_UseForce)
		{
			return;
		}
		float radius = threadData.m_Radius;
		float radius2 = threadData2.m_Radius;
		float averageRadius = (radius + radius2) / 2f;
		float outerRadius = averageRadius * m_ExternalRadius;
		if (distance < outerRadius)
		{
			// The soft force ratio goes from 0 at the outer radius to 1 at the inner radius and is
			// then squared. For average radius 1, external 1.2 and internal 0.8, a distance of 1.0
			// gives 0.2/0.4 = 0.5, squared to 0.25. The 0.001 floor prevents division by zero when
			// the internal radius is not smaller than the external one.
			float forceSpan = averageRadius * Mathf.Max(m_ExternalRadius - m_InternalRadius, 0.001f);
			float forceRatio = (outerRadius - distance) / forceSpan;
			forceRatio = Mathf.Min(forceRatio, 1f);
			forceRatio *= forceRatio;
			float averageMass = (threadData.m_Mass + threadData2.m_Mass) / 2f;
			Vector3 softForce = forceRatio * m_MaxForce * averageMass * normal;
			m_BroadphaseData.m_CollisionImpulses[threadID, object1ID] -= softForce;
			m_BroadphaseData.m_CollisionImpulses[threadID, object2ID] += softForce;
			Vector3 forceRelativeVelocity = threadData2.m_CachedVelocity - threadData.m_CachedVelocity;
			float forceNormalSpeed = Vector3.Dot(forceRelativeVelocity, normal);
			Vector3 forceTangentVelocity = forceRelativeVelocity - normal * forceNormalSpeed;
			Vector3 forceFrictionImpulse = forceTangentVelocity * (0.5f * Mathf.Clamp01(m_ForceFriction));
			m_BroadphaseData.m_CollisionImpulses[threadID, object1ID] += forceFrictionImpulse * threadData.m_Mass;
			m_BroadphaseData.m_CollisionImpulses[threadID, object2ID] -= forceFrictionImpulse * threadData2.m_Mass;
		}
	}

	/// <summary>
	/// Sums bubble i's impulse cells over all threads and zeroes them so the array is clean for the
	/// next step. Each call touches only its own bubble's column.
	/// </summary>
	public void ApplyPairImpulses(int i, int threadID)
	{
		BubbleThreadData threadData = m_Bubbles[i].m_ThreadData;
		Vector3 vector = VectorUtils.zero3;
		for (int j = 0; j < ThreadManager.s_NumThreads; j++)
		{
			vector += m_BroadphaseData.m_CollisionImpulses[j, i];
			m_BroadphaseData.m_CollisionImpulses[j, i] = VectorUtils.zero3;
		}
		threadData.m_RequiredImpulse += vector;
	}

	/// <summary>
	/// Applies all queued list changes, then updates two step timers: one counts steps with at
	/// least one attractor of genus Anything, the other counts steps without one, and each resets
	/// the other.
	/// </summary>
	private void UpdateLists()
	{
		AddAndRemoveBubbles();
		AddAndRemoveAttractors();
		AddAndRemoveWind();
		AddAndRemoveExplosions();
		AddAndRemovePulses();
		bool hasAnythingAttractor = false;
		int count = m_Attractors.Count;
		for (int i = 0; i < count; i++)
		{
			if (m_Attractors[i].m_Attractor.m_Genus == BubbleDefine.Genus.Anything)
			{
				hasAnythingAttractor = true;
				break;
			}
		}
		if (hasAnythingAttractor)
		{
			m_NoAttractorsTime = 0f;
			m_HasAttractorsTime += Time.fixedDeltaTime;
		}
		else
		{
			m_NoAttractorsTime += Time.fixedDeltaTime;
			m_HasAttractorsTime = 0f;
		}
	}

	/// <summary>
	/// Removals run before additions. A bubble not found in the live list has its pending addition
	/// cancelled instead, covering a bubble queued for both in the same step. Each added bubble
	/// gets fresh thread data.
	/// </summary>
	private void AddAndRemoveBubbles()
	{
		int count = m_BubblesToRemove.Count;
		for (int i = 0; i < count; i++)
		{
			Bubble bub = m_BubblesToRemove[i];
			bub.RemoveCallback();
			BubbleInstance item = m_Bubbles.Find((BubbleInstance x) => x.m_Bubble == bub);
			if (item == null || !m_Bubbles.Remove(item))
			{
				m_BubblesToAdd.Remove(bub);
			}
		}
		m_BubblesToRemove.Clear();
		count = m_BubblesToAdd.Count;
		for (int j = 0; j < count; j++)
		{
			Bubble bubble = m_BubblesToAdd[j];
			bubble.AddCallback();
			BubbleInstance item2 = new BubbleInstance(bubble, new BubbleThreadData());
			m_Bubbles.Add(item2);
		}
		m_BubblesToAdd.Clear();
	}

	private void AddAndRemoveAttractors()
	{
		bool listChanged = false;
		int count = m_AttractorsToRemove.Count;
		for (int i = 0; i < count; i++)
		{
			BubbleAttractor att = m_AttractorsToRemove[i];
			att.RemoveCallback();
			// Find returns null when the attractor is not live; removing null then fails, so the
			// pending addition is cancelled instead.
			AttractorInstance item = m_Attractors.Find((AttractorInstance x) => x.m_Attractor == att);
			if (m_Attractors.Remove(item))
			{
				listChanged = true;
			}
			else
			{
				m_AttractorsToAdd.Remove(att);
			}
		}
		m_AttractorsToRemove.Clear();
		count = m_AttractorsToAdd.Count;
		for (int j = 0; j < count; j++)
		{
			BubbleAttractor bubbleAttractor = m_AttractorsToAdd[j];
			bubbleAttractor.AddCallback();
			AttractorInstance item2 = new AttractorInstance(bubbleAttractor, new AttractorThreadData());
			m_Attractors.Add(item2);
			listChanged = true;
		}
		m_AttractorsToAdd.Clear();
		// The sorted array is rebuilt only when the live list actually changed.
		if (listChanged)
		{
			InitialiseSortedAttractorList();
		}
	}

	private void AddAndRemoveWind()
	{
		int count = m_WindToRemove.Count;
		for (int i = 0; i < count; i++)
		{
			WindVolume item = m_WindToRemove[i];
			if (!m_Wind.Remove(item))
			{
				m_WindToAdd.Remove(item);
			}
		}
		m_WindToRemove.Clear();
		count = m_WindToAdd.Count;
		for (int j = 0; j < count; j++)
		{
			WindVolume item2 = m_WindToAdd[j];
			m_Wind.Add(item2);
		}
		m_WindToAdd.Clear();
	}

	private void AddAndRemoveExplosions()
	{
		m_Explosions.Clear();
		int count = m_ExplosionsToAdd.Count;
		for (int i = 0; i < count; i++)
		{
			ExplosionInstance item = m_ExplosionsToAdd[i];
			m_Explosions.Add(item);
		}
		m_ExplosionsToAdd.Clear();
	}

	/// <summary>
	/// Advances each pulse ring by speed times the fixed step, e.g. speed 5 at 0.02 moves it 0.1,
	/// and drops rings past their range. The index is stepped back after RemoveAt so no element is
	/// skipped. New pulses are added after advancing, so their first step uses their starting
	/// distance.
	/// </summary>
	private void AddAndRemovePulses()
	{
		int count = m_PulsesToRemove.Count;
		for (int i = 0; i < count; i++)
		{
			m_Pulses.Remove(m_PulsesToRemove[i]);
		}
		m_PulsesToRemove.Clear();
		count = m_Pulses.Count;
		for (int j = 0; j < count; j++)
		{
			PulseInstance pulseInstance = m_Pulses[j];
			pulseInstance.m_Distance += Time.fixedDeltaTime * pulseInstance.m_Speed;
			if (pulseInstance.m_Distance > pulseInstance.m_Range)
			{
				m_Pulses.RemoveAt(j);
				count--;
				j--;
			}
		}
		count = m_PulsesToAdd.Count;
		for (int k = 0; k < count; k++)
		{
			PulseInstance item = m_PulsesToAdd[k];
			m_Pulses.Add(item);
		}
		m_PulsesToAdd.Clear();
	}

	/// <summary>
	/// Queued until the next step; ignored when no manager exists. AddAttractor, AddWind,
	/// BubbleCount, Explode and AddPulse, by contrast, require a manager.
	/// </summary>
	public static void AddBubble(Bubble toAdd)
	{
		if ((bool)Instance)
		{
			Instance.m_BubblesToAdd.Add(toAdd);
		}
	}

	public static void RemoveBubble(Bubble toRemove)
	{
		if ((bool)Instance)
		{
			Instance.m_BubblesToRemove.Add(toRemove);
		}
	}

	public static void AddAttractor(BubbleAttractor toAdd)
	{
		Instance.m_AttractorsToAdd.Add(toAdd);
	}

	public static void RemoveAttractor(BubbleAttractor toRemove)
	{
		if ((bool)Instance)
		{
			Instance.m_AttractorsToRemove.Add(toRemove);
		}
	}

	/// <summary>
	/// Linear search of the live list only, so an attractor still waiting in the add queue returns
	/// null.
	/// </summary>
	public static AttractorThreadData GetThreadData(BubbleAttractor att)
	{
		BubbleManager instance = Instance;
		if (instance != null && att != null)
		{
			List<AttractorInstance> attractors = Instance.m_Attractors;
			int count = attractors.Count;
			for (int i = 0; i < count; i++)
			{
				if (attractors[i].m_Attractor == att)
				{
					return attractors[i].m_ThreadData;
				}
			}
		}
		return null;
	}

	public static void AddWind(WindVolume toAdd)
	{
		Instance.m_WindToAdd.Add(toAdd);
	}

	public static void RemoveWind(WindVolume toRemove)
	{
		if ((bool)Instance)
		{
			Instance.m_WindToRemove.Add(toRemove);
		}
	}

	public static int BubbleCount()
	{
		return Instance.m_Bubbles.Count;
	}

	public static void Explode(Vector3 position, float strength)
	{
		Instance.m_ExplosionsToAdd.Add(new ExplosionInstance(position, strength));
	}

	/// <summary>
	/// The cooldown is global and static; with cooldown 1 and a last pulse at 5.0, the next one is
	/// accepted only after 6.0. Returns null when the request is rejected.
	/// </summary>
	public static PulseInstance AddPulse(Vector3 position, float speed, float strength, float range)
	{
		PulseInstance pulseInstance = null;
		if (Time.time > m_LastPulseTime + Instance.m_PulseCooldownTime)
		{
			pulseInstance = new PulseInstance(position, speed, strength, range);
			Instance.m_PulsesToAdd.Add(pulseInstance);
			m_LastPulseTime = Time.time;
		}
		return pulseInstance;
	}

	public static void RemovePulse(PulseInstance pulse)
	{
		BubbleManager instance = Instance;
		if (instance != null)
		{
			instance.m_PulsesToRemove.Add(pulse);
		}
	}

	/// <summary>
	/// Each explosion pushes away with strength divided by distance, with the distance floored at
	/// 1: strength 10 at 4 units gives 2.5, and anything within 1 unit gets the full strength.
	/// </summary>
	private Vector3 ExplosionForce(Vector3 bubblePos)
	{
		Vector3 force = VectorUtils.zero3;
		int count = m_Explosions.Count;
		for (int i = 0; i < count; i++)
		{
			Vector3 position = m_Explosions[i].m_Position;
			float strength = m_Explosions[i].m_Strength;
			Vector3 fromExplosion = bubblePos - position;
			force += fromExplosion.normalized * strength / Mathf.Max(fromExplosion.magnitude, 1f);
		}
		return force;
	}

	/// <summary>
	/// A pulse is a horizontal ring; a bubble is hit when its horizontal distance lies between the
	/// ring's radius and the radius one m_Timestep later. The push is upward with a random x/z
	/// tilt, scaled by strength over timestep. Pulses with an ID at or below the bubble's last
	/// recorded ID are skipped, so each pulse pushes a given bubble at most once.
	/// </summary>
	private Vector3 PulseForce(BubbleThreadData bub)
	{
		Vector3 result = VectorUtils.zero3;
		int lastPulseID = bub.m_LastPulseID;
		int count = m_Pulses.Count;
		for (int i = 0; i < count; i++)
		{
			PulseInstance pulseInstance = m_Pulses[i];
			if (pulseInstance.m_ID <= lastPulseID)
			{
				continue;
			}
			float distance = pulseInstance.m_Distance;
			float nextDistance = distance + pulseInstance.m_Timestep * pulseInstance.m_Speed;
			Vector3 flatOffset = bub.m_CachedPosition - pulseInstance.m_Position;
			flatOffset.y = 0f;
			float flatDistance = flatOffset.magnitude;
			if (!(flatDistance > distance) || !(flatDistance < nextDistance))
			{
				continue;
			}
			Vector3 push = VectorUtils.up3;
			push.x += ThreadSafeRNG.Value(0f - pulseInstance.m_RandomRange, pulseInstance.m_RandomRange);
			push.z += ThreadSafeRNG.Value(0f - pulseInstance.m_RandomRange, pulseInstance.m_RandomRange);
			push.Normalize();
			push *= pulseInstance.m_Strength / pulseInstance.m_Timestep;
			result += push;
			if (bub.m_LastPulseID < pulseInstance.m_ID)
			{
				bub.m_LastPulseID = pulseInstance.m_ID;
			}
		}
		return result;
	}

	/// <summary>
	/// Restarts the boosted-attraction countdown; FixedUpdate applies the multipliers while it is
	/// positive.
	/// </summary>
	public static void ActivateExtraAttraction()
	{
		Instance.m_ExtraAttractionTime = Instance.m_BaseExtraAttractionTime;
	}

	/// <summary>
	/// A negative time makes the next step restore both multipliers to 1.
	/// </summary>
	public static void DisableExtraAttraction()
	{
		Instance.m_ExtraAttractionTime = -1f;
	}
}
