/*
 * Counts the lights in a puzzle and, once every registered light is on, plays a one-time
 * completion sequence: arcs fly from each lit light, the camera focus turns on, objects are
 * swapped, a reward spawns, claimers start and the key is handed to a music stem source.
 * LightActivators call RegisterLight, then LightOn or LightOff, and SetActivated starts
 * HandleActivation and locks the counter active. LightCounterArcEffect makes one child object per
 * light, each with a LightCounterSingleArc that wanders on a small sphere, travels from the light
 * to the target, holds, then drifts off and destroys itself. LightLOD separately fades a light by
 * its distance to the nearest player.
 */
using System.Collections;
using System.Collections.Generic;
using Discord;
using UnityEngine;

/// <summary>
/// A generic counting script
/// LightActivators will signal their activation and deactivation to this class
/// When all registered lights are on the counter goes into the 'active' phase
/// </summary>
public class LightCounter : ExtendedMonoBehaviour
{
	[SerializeField] public GameObject m_RewardPrefab;
	[SerializeField] public GameObject m_ObjectToEnable;
	[SerializeField] public Color m_EffectColour = Color.green;
	[SerializeField] public float m_EffectTransitTime = 3.0f;
	[SerializeField] public float m_EffectHoldTime = 4.0f;
	[SerializeField] public float m_EffectExitTime = 3.0f;
	[SerializeField] public GameObject m_KeyTarget;
	[SerializeField] public GameObject m_Bouncer;
	[SerializeField] public GameObject m_ArcEffectPrefab;
	[SerializeField] public GameObject m_CompletionArcTarget;
	/// <summary>
	/// Once true it stays true: SetActivated returns early, so lights turning off afterwards no
	/// longer undo completion.
	/// </summary>
	[SerializeField] public bool m_Active;
	[SerializeField] public List<string> m_AddAccomplishments = new List<string>();
	[SerializeField] public List<GameObject> m_ObjectsToDisable;
	[SerializeField] public bool m_DisableBouncer;
	/// <summary>
	/// RegisterLight adds without checking for duplicates, so registering the same light twice
	/// raises the number of lit entries needed by one.
	/// </summary>
	[SerializeField] public List<LightActivator> m_AllLights = new List<LightActivator>();
	/// <summary>
	/// LightOn appends without a duplicate check and LightOff removes a single entry, so a light
	/// reported on twice counts twice.
	/// </summary>
	[SerializeField] public List<LightActivator> m_ActiveLights = new List<LightActivator>();
	[SerializeField] public float m_EffectWidth;
	[SerializeField] public Material m_EffectMaterial;

	/// <summary>
	/// True for the whole run of HandleActivation, so CountLightCounters treats a counter that is
	/// still mid-sequence as activated.
	/// </summary>
	private bool m_Activating;
	private GameObject m_RewardObject;
	private float m_ScaleRewardAnimationTime;
	private ObjectClaimer[] m_ObjectClaimers;
	private float m_ChallengedStart;
	private BubbleLookAt[] m_LookAts;
	private GameEvent m_OnActivationStart = new GameEvent();
	private GameEvent m_OnActivationComplete = new GameEvent();
	private CameraFocus m_Focus;

	/// <summary>
	/// True once activated or while the lit count is at least the registered count; with nothing
	/// registered this is already true.
	/// </summary>
	public bool IsComplete
	{
		get
		{
			return m_Active || !(m_ActiveLights.Count < m_AllLights.Count);
		}
	}
	public bool IsActivating
	{
		get
		{
			return m_Activating;
		}
	}

	public void RegisterLight(LightActivator light)
	{
		m_AllLights.Add(light);
	}

	public void UnregisterLight(LightActivator light)
	{
		m_AllLights.Remove(light);
	}

	//When the player is looking at this puzzle, we want the lights to follow
	public void UpdateLookAts(Vector3 position, bool force)
	{
		if (m_LookAts == null)
		{
			m_LookAts = GetComponentsInChildren<BubbleLookAt>(true);
		}
		int lim = m_LookAts.Length;
		if (force)
		{
			for (int i = 0; i < lim; i++)
			{
				BubbleLookAt look = m_LookAts[i];
				if (look)
				{
					look.ForceLook(position);
				}
			}
		}
		else
		{
			for (int i = 0; i < lim; i++)
			{
				BubbleLookAt look = m_LookAts[i];
				if (look)
				{
					m_LookAts[i].ClearForceLook();
				}
			}
		}
	}

	private void TryFindFocus()
	{
		if (m_Focus == null)
		{
			m_Focus = GetComponentInChildren<CameraFocus>();
		}
	}

	private void Start()
	{
		// Nothing here runs before boot: arc colours stay as they are and the counter is not
		// tracked by MusicStemExitChecker.
		if (BootLoader.Booted)
		{
			// Arcs are searched across the parent's whole hierarchy, so arcs under sibling objects
			// also take this counter's effect colour.
			LightConnectionArc[] arcs = transform.parent.GetComponentsInChildren<LightConnectionArc>();
			for (int i = arcs.Length; i-- > 0; )
			{
				// Arcs draw through their effect prefab and carry no LineRenderer of their own.
				LineRenderer line = arcs[i].GetComponent<LineRenderer>();
				if (line)
				{
					line.startColor = m_EffectColour;
					line.endColor = m_EffectColour;
				}
			}
			MusicStemExitChecker.TrackChallenge(this);
			SoundEngine.SetState("LastPuzzle", "False");
			StartCoroutine(WaitAndLookAt());
			TryFindFocus();
		}
	}

	private void OnDestroy()
	{
		if (BootLoader.Booted)
		{
			MusicStemExitChecker.StopTrackingChallenge(this);
			m_puzzlesUnlocked--;
		}
	}

	private IEnumerator WaitAndLookAt()
	{
		yield return new WaitForSeconds(5.0f);
		MusicStemRepeller repeller = GetComponentInChildren<MusicStemRepeller>(true);
		if (repeller)
		{
			UpdateLookAts(repeller.transform.position, true);
		}
	}

	//Keep track of active counters for counting
	private void OnEnable()
	{
		// The static list holds only enabled counters, and CountLightCounters reads it to total up
		// every puzzle in play.
		s_AllCounters.Add(this);
		TryFindFocus();
	}

	private void OnDisable()
	{
		s_AllCounters.Remove(this);
	}

	/// <summary>
	/// Tallies the enabled counters in the static list: complete or mid-activation ones count as
	/// activated, the rest as deactivated, and destroyed entries are skipped. With five counters,
	/// two complete and one activating, the result is activated 3 and deactivated 2.
	/// </summary>
	private void CountLightCounters(out int activated, out int deactivated)
	{
		activated = 0;
		deactivated = 0;
		int lim = s_AllCounters.Count;
		for (int i = 0; i < lim; i++)
		{
			if (s_AllCounters[i])
			{
				if (s_AllCounters[i].IsComplete || s_AllCounters[i].IsActivating)
				{
					activated++;
				}
				else
				{
					deactivated++;
				}
			}
		}
	}

	//Set Active
	private bool SetActivated(bool activated)
	{
		if (m_Active)//This object once triggered is always complete
		{
			return true;
		}
		// Returns true when already active or when the state changed, false when the request
		// matches the current state; a change to active starts HandleActivation unless one is
		// already running.
		if (activated != m_Active)
		{
			m_Active = activated;
			if (m_Active)
			{
				if (!m_Activating)
				{
					StartCoroutine(HandleActivation());
				}
			}
			else
			{
				StopAllCoroutines();
				if (m_RewardObject)
				{
					Destroy(m_RewardObject);
				}
				if (m_ObjectClaimers == null)
				{
					m_ObjectClaimers = GetComponentsInChildren<ObjectClaimer>();
				}
				int claimerCount = m_ObjectClaimers.Length;
				for (int i = 0; i < claimerCount; i++)
				{
					m_ObjectClaimers[i].Unclaim(false);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hands this counter to the first MusicStemSource under m_KeyTarget; nothing happens if either
	/// is missing.
	/// </summary>
	private void AddKeyDirectly()
	{
		if (m_KeyTarget != null)
		{
			MusicStemSource src = m_KeyTarget.GetComponentInChildren<MusicStemSource>();
			if (src)
			{
				src.AddKey(this);
			}
		}
	}

	private void DisableBouncerDirectly()
	{
		if (m_Bouncer)
		{
			MusicStemBouncer src = m_Bouncer.GetComponentInChildren<MusicStemBouncer>();
			if (src)
			{
				src.DirectDisable();
			}
		}
	}

	/// <summary>
	/// Each configured status goes to the player nearest this object with the Limbo lifetime; if no
	/// player is returned nothing is added.
	/// </summary>
	private void AddAccomplishments()
	{
		PlayerSession user = PlayerSessionManager.GetNearestPlayer(transform.position);
		if (user)
		{
			int count = m_AddAccomplishments.Count;
			for (int i = 0; i < count; i++)
			{
				user.Data.AddStatus(m_AddAccomplishments[i], PlayerData.StatusLifetime.Limbo);
			}
		}
	}

	/// <summary>
	/// Everything before the wait runs in the same frame as the LightOn that completed the puzzle,
	/// and m_Activating is cleared only after every later step.
	/// </summary>
	private IEnumerator HandleActivation()
	{
		m_Activating = true;
		if (MusicStemExitChecker.PuzzlesComplete())
		{
			SoundEngine.SetState("LastPuzzle", "True");
		}
		m_OnActivationStart.Signal();

		if (Singleton<DNA>.Exists)
		{
			// The payload is a one-field JSON object built by concatenation, for example
			// {"name":"Puzzle_A"} for an object named Puzzle_A.
			string customJson = "{\"name\":\"" + this.gameObject.name + "\"}";
			Singleton<DNA>.Instance.SendCustomEvent("puzzle_complete", customJson, null);
		}

		AddAccomplishments();

		if (m_DisableBouncer)
		{
			DisableBouncerDirectly();
		}
		int lim = m_ActiveLights.Count;
		for (int j = 0; j < lim; j++)
		{
			m_ActiveLights[j].SignalCompleted();
		}
		// Arcs gather on m_CompletionArcTarget when set, otherwise on this object, through the
		// LightCounterArcEffect fetched there with CheckForOrAddComponent.
		GameObject arcTarget = gameObject;
		if (m_CompletionArcTarget != null)
		{
			arcTarget = m_CompletionArcTarget;
		}
		LightCounterArcEffect arcSrc = CheckForOrAddComponent<LightCounterArcEffect>(arcTarget, true);
		for (int i = 0; i < lim; i++)
		{
			arcSrc.AddArc(m_ActiveLights[i], m_EffectMaterial, m_EffectWidth, m_EffectColour, m_EffectTransitTime, m_EffectHoldTime, m_EffectExitTime, m_ArcEffectPrefab);
		}
		// With four or fewer lights each light gets a second arc, so three lights give six arcs.
		if (lim <= 4)
		{
			for (int i = 0; i < lim; i++)
			{
				arcSrc.AddArc(m_ActiveLights[i], m_EffectMaterial, m_EffectWidth, m_EffectColour, m_EffectTransitTime, m_EffectHoldTime, m_EffectExitTime, m_ArcEffectPrefab);
			}
		}
		TryFindFocus();
		// Focus stays on through arc travel and hold: with defaults 3 + 4 − 1 the wait is 6
		// seconds, ending one second before the arcs start to exit.
		if (m_Focus != null)
		{
			m_Focus.enabled = true;
		}
		yield return new WaitForSeconds(m_EffectTransitTime + m_EffectHoldTime - 1.0f);
		if (m_Focus != null)
		{
			m_Focus.enabled = false;
		}
		
		// The m_ObjectsToDisable list is applied only when there is also an object to enable.
		if (m_ObjectToEnable != null)
		{
			m_ObjectToEnable.SetActive(true);
			SetState(true);
		}

		if (m_RewardPrefab != null)
		{
			m_RewardObject = transform.Instantiate(m_RewardPrefab, Vector3.zero, default(Quaternion));
			m_RewardObject.transform.localPosition = VectorUtils.zero3;
			m_RewardObject.transform.localRotation = Quaternion.identity;

			if (m_ScaleRewardAnimationTime > 0.0f)
			{
				// While growing, every child Rigidbody is made kinematic so physics cannot move
				// the small reward; the original flags are kept in kin and put back afterwards.
				Rigidbody[] rb = m_RewardObject.GetComponentsInChildren<Rigidbody>();
				int rbCount = rb.Length;
				bool[] kin = null;
				if (rb.Length > 0)
				{
					kin = new bool[rbCount];
					for (int i = 0; i < rbCount; i++)
					{
						kin[i] = rb[i].isKinematic;
						rb[i].isKinematic = true;
					}
				}

				m_RewardObject.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
				m_RewardObject.SetActive(true);

				float time = 0.0f;

				while (time < m_ScaleRewardAnimationTime)
				{
					// Scale starts at 0.05 and adds the smoothstepped progress, clamped to 1:
					// halfway through it is 0.55, and it reaches 1 once smoothstep passes 0.95.
					float ratio = time / m_ScaleRewardAnimationTime;
					ratio = Mathf.SmoothStep(0.0f, 1.0f, ratio);
					float scale = Mathf.Clamp01(0.05f + ratio);
					m_RewardObject.transform.localScale = new Vector3(scale, scale, scale);
					time += Time.deltaTime;
					yield return null;
				}
				m_RewardObject.SetActive(false);
				m_RewardObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				for (int i = 0; i < rbCount; i++)
				{
					rb[i].isKinematic = kin[i];
				}
			}
			m_RewardObject.SetActive(true);
		}
		

		//claim objects
		if (m_ObjectClaimers == null)
		{
			m_ObjectClaimers = GetComponentsInChildren<ObjectClaimer>();
		}
		lim = m_ObjectClaimers.Length;
		for (int i = 0; i < lim; i++)
		{
			m_ObjectClaimers[i].StartClaiming(true);
		}
		//signal complete
		lim = m_ActiveLights.Count;
		for (int i = 0; i < lim; i++)
		{
			m_ActiveLights[i].SignalDone();
		}
		UpdateLookAts(VectorUtils.zero3, false);
		AddKeyDirectly();
		m_OnActivationComplete.Signal();
		m_Activating = false;
	}

	/// <summary>
	/// The first call stores the time in m_ChallengedStart. With three registered lights, the third
	/// call makes the count 3, which meets 3 and starts activation; earlier calls return false.
	/// </summary>
	public bool LightOn(LightActivator light)
	{
		if (m_ChallengedStart == 0.0f)
		{
			m_ChallengedStart = Time.time;
		}
		m_ActiveLights.Add(light);
		return SetActivated((m_ActiveLights.Count >= m_AllLights.Count));
	}

	public void LightOff(LightActivator light)
	{
		m_ActiveLights.Remove(light);
		SetActivated((m_ActiveLights.Count >= m_AllLights.Count));
	}

	private void SetState(bool triggered)
	{
		int lim = m_ObjectsToDisable.Count;
		for (int i = 0; i < lim; i++)
		{
			if (m_ObjectsToDisable[i])
			{
				m_ObjectsToDisable[i].SetActive(!triggered);
			}
		}
	}

	private static List<LightCounter> s_AllCounters = new List<LightCounter>();

	private static int m_puzzlesUnlocked = 0;
}

/// <summary>
/// Supports multiple arcs linked to a LightCounter.
/// For each light it instantiates a temp game object with a LightCounterSingleArc that tracks the light
/// </summary>
public class LightCounterArcEffect : ExtendedMonoBehaviour
{
	/// <summary>
	/// Each call creates a new child named after the light plus "_Arc", set to this object's local
	/// origin with identity rotation and unit scale, and initialises a LightCounterSingleArc on it
	/// that later destroys that child.
	/// </summary>
	public void AddArc(LightActivator src, Material mat, float width, Color col, float transitTime, float holdTime, float exitTime, GameObject effectPrefab)
	{
		GameObject tempObj = new GameObject();
		tempObj.name = src.name + "_Arc";
		tempObj.transform.SetParent(transform, true);
		tempObj.transform.localScale = VectorUtils.one3;
		tempObj.transform.localPosition = VectorUtils.zero3;
		tempObj.transform.localRotation = Quaternion.identity;
		LightCounterSingleArc cv = tempObj.AddComponent<LightCounterSingleArc>();
		cv.Init(src, mat, width, col, transitTime, holdTime, exitTime, effectPrefab);
	}
}

/// <summary>
/// A single arc. Multiple are used to create the effect seen in the final bulbs
/// </summary>
public class LightCounterSingleArc : ExtendedMonoBehaviour
{
	[SerializeField] public float m_Radius = 2.0f;	//base sphere radius
	[SerializeField] public float m_TimeLength = 2.0f;	//how many seconds this arc is
	[SerializeField] public float m_Speed = 3.0f;	//wander speed
	[SerializeField] public float m_WanderRate = 0.1f;	//wander 'impulse'

	private Vector3 m_CurrPos;	//pos of wander
	private Vector3 m_Vel;	//velocity of wander
	private List<Vector3> m_Points = new List<Vector3>();	//pos vectors list
	private List<Vector3> m_Origin = new List<Vector3>();	//origin vectors list
	private int m_WritePoint;	//for updating the points list
	private int m_PointCount;	//how many points to add to the line
	private float m_TransferRatio;	//to make the counter line apppear to extend
	private float m_Age;
	private float m_TransitTime = 3.0f;	//how long to transfer to the new position
	private float m_HoldTime = 3.0f;	//how long to fix on the new position
	private float m_ExitTime = 3.0f;	//how long to move away from the new position
	private Vector3 m_ExitDir = VectorUtils.up3;	//direction of exit
	private GameObject m_EffectObject;	//object for particle effect
	private LightActivator m_Start;	//the light being tracked

	/// <summary>
	/// The serialized radius, speed and wander rate are replaced here; m_TimeLength still sets the
	/// trail length, 2 seconds giving 120 points.
	/// </summary>
	public void Init(LightActivator start, Material mat, float width, Color col, float transitTime, float holdTime, float exitTime, GameObject effectPrefab)
	{
		m_PointCount = Mathf.FloorToInt(m_TimeLength * 60);
		m_Points = new List<Vector3>(m_PointCount);
		m_Origin = new List<Vector3>(m_PointCount);

		m_Radius = 0.5f;
		m_Speed = 6.0f;
		m_WanderRate = 20.0f;
		m_TransitTime = transitTime;
		m_HoldTime = holdTime;
		m_ExitTime = exitTime;
		if (effectPrefab != null)
		{
			m_EffectObject = transform.Instantiate(effectPrefab, Vector3.zero, default(Quaternion));
			m_EffectObject.SetActive(true);
		}

		// The wander starts at a random point on the unit sphere with a velocity tangent to it at
		// m_Speed.
		m_CurrPos = UnityEngine.Random.onUnitSphere;
		m_Vel = Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, m_CurrPos).normalized * m_Speed;
		// The exit direction has a random length of 0.5 to 1.5, and a y below −0.3 is mirrored, so
		// the exit never points with y below −0.3.
		m_ExitDir = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.5f, 1.5f);
		if (m_ExitDir.y < -0.3f)
		{
			m_ExitDir.y = -m_ExitDir.y;
		}
		m_Start = start;
		
		// The trail is prefilled with one frame's worth of motion per point, so it is full from
		// the first frame; the prefill does not age the arc.
		for (int i = 0; i < m_PointCount; i++)
		{
			UpdatePosition(0.016f, false);
		}
	}

	/// <summary>
	/// Both the effect object and the trail use the smoothstepped transfer ratio: at 0 they sit on
	/// the light with zero radius, at 1 on this object with full radius. The upward offset
	/// sin(√ratio·π)·4 is zero at both ends and peaks at 4 units when ratio is 0.25, lifting the
	/// effect in a hump on the way across.
	/// </summary>
	private void AddPos(Vector3 pos)
	{
		float ratio = Mathf.SmoothStep(0, 1f, m_TransferRatio);
		if (m_EffectObject != null)
		{
			float strength = Mathf.Sin(Mathf.Pow(ratio, 0.5f) * Mathf.PI);
			Vector3 wanderPos = pos * (m_Radius * ratio) + Vector3.Lerp(m_Start.transform.position, transform.position, ratio) + m_Start.transform.up * strength * 4.0f;
			m_EffectObject.transform.position = wanderPos;
		}

		// Points are appended until m_PointCount is reached, then overwritten in a ring from
		// m_WritePoint, so the lists hold the most recent positions.
		if (m_Points.Count < m_PointCount)
		{
			m_Points.Add(pos * (m_Radius * ratio));
			m_Origin.Add(Vector3.Lerp(m_Start.transform.position, transform.position, ratio));
		}
		else
		{
			m_Points[m_WritePoint] = pos * (m_Radius * ratio);
			m_Origin[m_WritePoint] = Vector3.Lerp(m_Start.transform.position, transform.position, ratio);
			m_WritePoint = (m_WritePoint + 1) % m_Points.Count;
		}
	}

	/// <summary>
	/// Steps of 0.0001 seconds or less are ignored. The velocity gets a random kick scaled by
	/// m_WanderRate, the position moves and is renormalised onto the unit sphere, then the velocity
	/// is projected onto the tangent plane and reset to m_Speed, so the point wanders over the
	/// sphere at constant speed.
	/// </summary>
	private void UpdatePosition(float deltaTime, bool age = true)
	{
		if (deltaTime > 0.0001f)
		{
			Vector3 tempVel = m_Vel + deltaTime * m_WanderRate * UnityEngine.Random.onUnitSphere;
			m_CurrPos += m_Vel * deltaTime;
			m_CurrPos = m_CurrPos.normalized;
			m_Vel = VectorUtils.ProjectOntoPlane(tempVel, m_CurrPos).normalized * m_Speed;
			AddPos(m_CurrPos);

			if (age && PauseManager.IsGamePaused == false)
			{
				// After transit plus hold the object drifts along m_ExitDir with speed rising with
				// the square of exit progress; with 3, 4 and 3 seconds drift starts at 7 seconds
				// and the object is destroyed just after 10.
				if (m_Age > m_TransitTime + m_HoldTime)
				{
					float ratio = (m_Age - (m_TransitTime + m_HoldTime)) / m_ExitTime;
					transform.position += m_ExitDir * (Time.deltaTime * ratio * ratio * 3.0f);
				}

				if (m_Age > m_TransitTime + m_HoldTime + m_ExitTime)
				{
					Destroy(gameObject);
				}
				m_Age += deltaTime;
			}
		}
	}

	private void Update()
	{
		if (PauseManager.IsGamePaused == false)
		{
			UpdatePosition(Time.deltaTime);
			// The ratio rises linearly to 1 over m_TransitTime, reaching 0.5 at 1.5 seconds for a
			// 3-second transit; a zero transit time divides to infinity, which Min caps at 1.
			m_TransferRatio = Mathf.Min(1.0f, m_TransferRatio + Time.deltaTime / m_TransitTime);
		}
	}
}

public class LightLOD : MonoBehaviour
{
	public Light m_Light;
	public float m_LODStart = 70;
	public float m_LODRange = 50;
	
	/// <summary>
	/// Read on enable, used as full brightness and restored on disable.
	/// </summary>
	private float m_OriginalIntensity;

	private void OnEnable()
	{
		if (BootLoader.Booted)
		{
			if (m_Light == null)
			{
				m_Light = GetComponent<Light>();
			}
			if (m_Light != null)
			{
				m_OriginalIntensity = m_Light.intensity;
			}
			StopAllCoroutines();
			StartCoroutine(CheckLOD());
		}
	}

	private void OnDisable()
	{
		if (m_Light != null)
		{
			m_Light.intensity = m_OriginalIntensity;
		}
		StopAllCoroutines();
	}

	private IEnumerator CheckLOD()
	{
		bool running = true;
		float waitTime = (UnityEngine.Random.value + 0.5f) * 3.0f;//Wait between 1.5 and 4.5 seconds to force this off-update
		while (running)
		{
			if (waitTime > 0.0f)
			{
				yield return YieldUtils.Seconds(waitTime);
			}
			else
			{
				yield return null;
			}
			if (m_Light == null)
			{
				m_Light = GetComponent<Light>();
			}
			PlayerSession player = PlayerSessionManager.GetNearestPlayer(transform.position);
			if ((player) && (m_Light != null))
			{
				// Distances are compared squared; with start 70 and range 50, a player beyond 120
				// turns the light off and one within 70 gets full intensity.
				float sqrDist = (player.Position - transform.position).sqrMagnitude;
				float sqrTotalRange = (m_LODStart + m_LODRange) * (m_LODStart + m_LODRange);
				float sqrStart = m_LODStart * m_LODStart;
				if (sqrDist > sqrTotalRange)
				{
					m_Light.enabled = false;
					m_Light.intensity = 0.0f;
					waitTime = (UnityEngine.Random.value + 0.5f) * 3.0f;
				}
				else if (sqrDist <= sqrStart)
				{
					m_Light.enabled = true;
					m_Light.intensity = 1.0f * m_OriginalIntensity;
					waitTime = (UnityEngine.Random.value + 0.5f) * 0.4f;
				}
				else
				{
					// Intensity falls linearly in squared distance: at 100 units, 1 − (10000 −
					// 4900)/(14400 − 4900) ≈ 0.46 of the original. This band is rechecked every
					// frame, the near band every 0.2 to 0.6 seconds, the far band every 1.5 to
					// 4.5.
					float intensity = 1.0f - (((sqrDist - sqrStart) / (sqrTotalRange - sqrStart)));
					m_Light.enabled = true;
					m_Light.intensity = intensity * m_OriginalIntensity;
					waitTime = 0.0f;
				}
			}
			else
			{
				yield return null;
			}
		}
	}
}
