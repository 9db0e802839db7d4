/// <summary>
/// Moves an eye object inside the avatar's eye and turns m_Body toward a smoothed look direction,
/// recomputing both every LateUpdate from move input, body velocity and any running jump curve. It
/// tracks idle, resting and sleeping through start times that the setters record on each change,
/// and signals sleep events when that state flips. A separate coroutine drives blinks through the
/// animator. Input and the view are connected in Start only after boot, and Jump listening follows
/// enable and disable.
/// </summary>
public class Joy : Discord.PlayerSpecificMonoBehaviour
{
	private static int s_BlinkingHash = UnityEngine.Animator.StringToHash("blinking");
	private static int s_TurningDot = UnityEngine.Animator.StringToHash("turningdot");
    
	public UnityEngine.GameObject m_Body = null;

	public UnityEngine.GameObject m_Eye = null;
	public UnityEngine.Animator m_Animator = null;

	public UnityEngine.AnimationCurve m_CurrentCurve;
	public float m_CurrentCurveStart;
	
	/// <summary>
	/// In LateUpdate this curve is multiplied by the eye radius, so the eye dips a full radius down
	/// at 0.1 s and then rises a full radius up by 0.5 s.
	/// </summary>
	public UnityEngine.AnimationCurve m_JumpHeightCurve = new UnityEngine.AnimationCurve(
		new UnityEngine.Keyframe(0, 0),
		new UnityEngine.Keyframe(0.1f, -1),
		new UnityEngine.Keyframe(0.5f, 1)
		);
		
	public float m_DistanceFromEdge = 0.1f;
	public float m_AnimationSpeed = 20;

	public float m_BlinkMin = 2.0f;
	public float m_BlinkMax = 3.0f;

	public float m_DoubleBlinkChance = 0.5f;
	public float m_DoubleBlinkTime = 0.3f;
	
	public float m_InwardsSpeed = 0.2f;
	public float m_OutwardsSpeed = 10f;
	public float m_VerticalSpeed = 10f;
	public float m_VerticalStretch = 10f;
	public float m_MaxVerticalSpeed = 5f;
	public UnityEngine.Vector3 m_VerticalDirection = Discord.VectorUtils.up3;

	public UnityEngine.Vector3 m_LookAtMultiplier = new UnityEngine.Vector3(1, 0.5f, 1);
	[UnityEngine.HideInInspector]
	public UnityEngine.Vector3 m_LookAtOffset = Discord.VectorUtils.zero3;
	public float m_DirectionSyrup = 10.0f;

	public float m_SleepyTime = 10f;

	public float m_MinimumRestSpeed = 0.5f;

	public float m_IdleLookAtMovementTime = 2;

	public float m_IgnoreFocusTime = 2;
	public float m_IgnoreFocusAccThold = 1;
	public float m_IgnoreFocusTurnThold = 45;
	/// <summary>
	/// Zero means no focus-ignore window is open, and any other value is the time at which the
	/// current window began.
	/// </summary>
	private float m_IgnoreFocusStart;

	private float m_PreviousBodySpeed = 0f;
	private float m_EdgePusher = 0f;
	private float m_IdleStart = 0f;

	private UnityEngine.Vector3 m_TargetPosition = Discord.VectorUtils.zero3;
	private Discord.SmoothDirection m_SmoothDirection = new Discord.SmoothDirection(3f);
	private UnityEngine.Vector3 m_SmoothPosition = Discord.VectorUtils.zero3;

	private Avatar m_Avatar;

	public bool IsIdle { get; set; }

	public bool IsAsleep { get; set; }
	
	// Set this to change what the avatar is focussed at
	[UnityEngine.HideInInspector]
	public UnityEngine.Transform m_LookAtTransform = null;
	
	private UnityEngine.Vector3 m_InputDirection = Discord.VectorUtils.zero3;

	private UnityEngine.Vector3 m_SafeDirection = Discord.VectorUtils.forward3;
	private Discord.GameView m_View;
	
	private Discord.InputMap m_Input;
	private Discord.InputAxis2D m_MoveInput;

	private bool m_IsResting = false;
	private float m_RestingStart = 0;

	private Discord.GameEvent m_JoySleepStart = new Discord.GameEvent();
	private Discord.GameEvent m_JoySleepEnd = new Discord.GameEvent();

	void Start()
	{
		if (Discord.BootLoader.Booted)
		{
			ConnectReference(ref m_Input);
			m_MoveInput = m_Input.GetInput<Discord.InputAxis2D>("Move");

			int playerId = PlayerID;
			// A negative id leaves the view unset here, and LateUpdate tries again every frame.
			if (playerId >= 0)
			{
				m_View = Discord.GameViewManager.Instance.GetFirstPlayerView(playerId);
			}

			m_SmoothDirection.SetNow(m_SafeDirection);
		}
	}
	
	private void OnEnable()
	{
		if (Discord.BootLoader.Booted)
		{
			m_Avatar = GetComponentInParent<Avatar>();
			Discord.EventManager.Listen("Jump", m_Avatar.gameObject, OnJump);

			StartCoroutine(BlinkRoutine());
		}
	}

	private void OnDisable()
	{
		if (Discord.BootLoader.Booted && m_Avatar != null)
		{
			Discord.EventManager.Ignore("Jump", m_Avatar.gameObject, OnJump);	
		}
	}

	void OnJump()
	{
		m_CurrentCurveStart = UnityEngine.Time.time;
		m_CurrentCurve = m_JumpHeightCurve;
	}

	void SetResting(bool resting)
	{
		// The start time is only recorded on the change into resting, so elapsed time counts from
		// when the rest began.
		if (resting != m_IsResting)
		{
			m_IsResting = resting;
			if (resting)
			{
				m_RestingStart = UnityEngine.Time.time;
			}
		}
	}

	void UpdateSleeping()
	{
		float elapsed = UnityEngine.Time.time - m_RestingStart;
		// Sleep needs a rest longer than m_SleepyTime with the avatar neither attracting nor
		// dropping, and the events fire only when the state flips.
		bool sleeping = m_IsResting && elapsed > m_SleepyTime // JOY : is not interested in the environment
			&& !m_Avatar.State.Check(AvatarStateFlag.Attracting)
			&& !m_Avatar.State.Check(AvatarStateFlag.Dropping);
		if (sleeping != IsAsleep)
		{
			IsAsleep = sleeping;
			if (sleeping)
			{
				m_JoySleepStart.Signal();
			}
			else
			{
				m_JoySleepEnd.Signal();
			}
		}
	}

	void SetSafeLookat(UnityEngine.Vector3 direction)
	{
		// Slower directions are ignored so the last direction is kept, and with the default
		// multiplier (1, 0.5, 1) the vertical part is halved before normalizing.
		if (direction.sqrMagnitude > m_MinimumRestSpeed * m_MinimumRestSpeed)
		{
			m_SafeDirection.x = direction.x * m_LookAtMultiplier.x;
			m_SafeDirection.y = direction.y * m_LookAtMultiplier.y;
			m_SafeDirection.z = direction.z * m_LookAtMultiplier.z;
			m_SafeDirection = m_SafeDirection.normalized;
		}
	}

	void SetIdle(bool idle)
	{
		if (IsIdle != idle)
		{
			IsIdle = idle;

			if (idle)
			{
				m_IdleStart = UnityEngine.Time.time;
			}
			else
			{
				// Leaving idle opens a window in which the eye ignores m_LookAtTransform.
				m_IgnoreFocusStart = UnityEngine.Time.time;
			}
		}
	}

	void LateUpdate()
	{
		float deltaT = UnityEngine.Time.deltaTime;
		
		// A zero delta, as when paused, is skipped, which also keeps the acceleration division
		// below valid.
		if (m_Avatar == null || m_Avatar.Body == null || deltaT <= 0)
		{
			return;
		}

		if (m_View == null)
		{
			m_View = Discord.GameViewManager.Instance.GetFirstPlayerView(PlayerID);
		}
		
		UnityEngine.Vector3 velocity = m_Avatar.Body.velocity;
		float speed = velocity.magnitude;
		// This acceleration is the change in speed magnitude per second, so a sudden start or stop
		// also opens the focus-ignore window.
		float acceleration = (speed - m_PreviousBodySpeed) / deltaT;
		m_PreviousBodySpeed = speed;
		
		if (UnityEngine.Mathf.Abs(acceleration) >= m_IgnoreFocusAccThold)
		{
			m_IgnoreFocusStart = UnityEngine.Time.time;
		}
		
		// Only upward motion counts: y = 2.5 with the default maximum of 5 gives 0.5, and any fall
		// gives 0.
		float verticalRatio = UnityEngine.Mathf.Clamp(velocity.y / m_MaxVerticalSpeed, 0, 1);
		
		UnityEngine.Vector3 verticalVelocity = m_VerticalDirection * verticalRatio;
		
		transform.rotation = UnityEngine.Quaternion.identity;

		UnityEngine.Vector3 oldInputDirection = m_InputDirection;
		UnityEngine.Vector2 inputXZ = (UnityEngine.Vector2)m_MoveInput;
		m_InputDirection = m_View.MapInputIntoXZViewFlat(inputXZ, Discord.VectorUtils.up3);
		// Why are we deciding we're idle based on the xz input? It means we wont listen for it if we're falling. 
		Discord.VectorUtils.LimitLength(ref m_InputDirection, 1);
		float inputMagnitude = m_InputDirection.magnitude;
		SetIdle(inputMagnitude < 0.1f);
		
        // UnityEngine.Vector2.Angle appears to have acceleration if you run along the xyz at the right speed...
        if (oldInputDirection.sqrMagnitude > 0.25f && inputMagnitude > 0.5f)
		{
			// 57.29578 converts radians to degrees, and the check only runs when both the old and
			// new input are substantial, so small stick noise opens no window.
			float angleChange = 57.29578f * UnityEngine.Mathf.Acos(UnityEngine.Mathf.Clamp(UnityEngine.Vector3.Dot(oldInputDirection.normalized, m_InputDirection.normalized), -1, 1));
			
			if (angleChange > m_IgnoreFocusTurnThold)
			{
				m_IgnoreFocusStart = UnityEngine.Time.time;
			}
		}

		if (IsIdle)
		{
			float idleTime = UnityEngine.Time.time - m_IdleStart;
			// Once idle long enough, the look direction follows the body's own velocity instead of
			// the input.
			if (idleTime >= m_IdleLookAtMovementTime)
			{
				SetSafeLookat(velocity);
			}

			// The edge pusher drifts back toward the center while idle and toward the rim while
			// moving, each at its own speed.
			m_EdgePusher = UnityEngine.Mathf.MoveTowards(m_EdgePusher, 0, deltaT * m_InwardsSpeed);
		}
		else
		{
			UnityEngine.Vector3 lookAt = m_InputDirection;
			// Bit of a cheat, but imbue some forwards preference to look along the Z when we have some Y
			lookAt.y += UnityEngine.Mathf.Clamp(velocity.y, -1, 1);
			
			SetSafeLookat(lookAt);

			m_EdgePusher = UnityEngine.Mathf.MoveTowards(m_EdgePusher, 1, deltaT * m_OutwardsSpeed);
		}

		SetResting(IsIdle && velocity.sqrMagnitude < m_MinimumRestSpeed * m_MinimumRestSpeed);
		UpdateSleeping();

		// Merge bounce and input
		float finalMovementRatio = UnityEngine.Mathf.Clamp01(m_EdgePusher + UnityEngine.Mathf.Abs(verticalRatio));
		// Scaling by the lossy y scale keeps the margin from the eye's edge in world units.
		float radius = m_Avatar.EyeRadius - m_DistanceFromEdge * (transform.lossyScale.y); // Vertical stretch handled by parent

		// Upward motion dominates the direction: a ratio of 0.5 with stretch 10 adds 5 upward to a
		// unit safe direction.
		UnityEngine.Vector3 direction = Discord.VectorUtils.SafeNormalize(verticalVelocity * m_VerticalStretch + m_SafeDirection);
		m_TargetPosition = direction * radius * finalMovementRatio;

		float speedUsed = m_InwardsSpeed;
		// Near the center the slow inward speed is used, and otherwise whichever of vertical
		// motion or edge push is larger picks its speed.
		if (finalMovementRatio > 0.1f)
		{
			if (verticalRatio > m_EdgePusher)
			{
				speedUsed = m_VerticalSpeed;
			}
			else
			{
				speedUsed = m_OutwardsSpeed;
			}
		}

		// Animation trumps direction
		if (m_CurrentCurve != null)
		{
			float currentTime = UnityEngine.Time.time - m_CurrentCurveStart;
			// A running curve replaces the direction entirely and moves the eye straight up or
			// down, then clears itself once its total time has passed.
			m_TargetPosition = new UnityEngine.Vector3(0, m_CurrentCurve.Evaluate(currentTime) * radius, 0);

			if (currentTime >= Discord.AnimationUtils.AnimationCurveTotalTime(m_CurrentCurve))
			{
				m_CurrentCurveStart = 0;
				m_CurrentCurve = null;
			}

			speedUsed = m_AnimationSpeed;
		}

		// The step is deltaTime times the chosen speed, and Lerp clamps it at 1, so high speeds
		// snap straight to the target.
		m_SmoothPosition = UnityEngine.Vector3.Lerp(m_SmoothPosition, m_TargetPosition, UnityEngine.Time.deltaTime * speedUsed);

		UnityEngine.Vector3 eyeDirection = m_SafeDirection;
		// While the window is open the eye keeps the safe direction, and the window closes once
		// m_IgnoreFocusTime has passed; m_LookAtTransform only takes over from the next frame.
		if (m_IgnoreFocusStart > 0)
		{
			float ignoreTime = UnityEngine.Time.time - m_IgnoreFocusStart;
			if (ignoreTime >= m_IgnoreFocusTime)
			{
				m_IgnoreFocusStart = 0;
			}
		}
		else if (m_LookAtTransform != null)
		{
			eyeDirection = m_LookAtTransform.position + m_LookAtOffset - m_Avatar.EyePosition;
			eyeDirection = Discord.VectorUtils.SafeNormalize(eyeDirection);
		}
		
		m_SmoothDirection.SetTrackingRate(m_DirectionSyrup);
		m_SmoothDirection.Value = eyeDirection;
		m_SmoothDirection.Update(UnityEngine.Time.deltaTime);
		
		// This is 1 once the smoothed direction has caught up and lower while it is still turning,
		// which drives the turning animation.
		float turnRatio = UnityEngine.Vector3.Dot((UnityEngine.Vector3)m_SmoothDirection, eyeDirection);
		m_Animator.SetFloat(s_TurningDot, turnRatio);
		
		// The offset is added to the parent's world position, so the eye sits relative to the
		// parent without taking on its rotation.
		transform.position = transform.parent.transform.position + m_SmoothPosition;

		// Rotate body to face look at direction
		m_Body.transform.rotation = UnityEngine.Quaternion.LookRotation(m_SmoothDirection.Value);
	}

	System.Collections.IEnumerator BlinkRoutine()
	{
		// Each blink holds the flag for one frame, and a second blink follows after
		// m_DoubleBlinkTime with probability m_DoubleBlinkChance.
		while (m_Animator != null)
		{
			float delay = UnityEngine.Random.Range(m_BlinkMin, m_BlinkMax);
			yield return Discord.YieldUtils.Seconds(delay);

			m_Animator.SetBool(s_BlinkingHash, true);
			yield return null;
			m_Animator.SetBool(s_BlinkingHash, false);

			if (UnityEngine.Random.Range(0.0f, 1.0f) < m_DoubleBlinkChance)
			{
				yield return Discord.YieldUtils.Seconds(m_DoubleBlinkTime);

				m_Animator.SetBool(s_BlinkingHash, true);
				yield return null;
				m_Animator.SetBool(s_BlinkingHash, false);
			}
		}
	}
}
