/*
 * Turns the avatar's movement into two published game values each frame: an activity score and a
 * running count of time spent moving. Update samples the avatar's eye position and the Move stick.
 * It converts each one's change since the last sample into a rate, smooths both rates, maps each
 * through its curve and sums the results times m_FinalScale. Start must resolve the input and the
 * avatar first. Without an avatar the values keep their last state. Both values are zeroed when
 * the frame delta is tiny, when the screen is partly covered, or on disable while MusicSync
 * exists.
 */
using UnityEngine;
using Discord;

public class ActivityTracker : MusicSyncMonoBehaviour
{
	/// <summary>
	/// The curves map smoothed world speed and smoothed stick-change rate to score parts; with the
	/// default linear keys, a rate of 0.5 contributes 0.5 before scaling.
	/// </summary>
	public AnimationCurve    m_ResultBySpeed       = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	public AnimationCurve    m_ResultByPadActivity = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	public float             m_FinalScale          = 100.0f;
	
	private GameFloatValue   m_AvatarPlusPadSpeed = new GameFloatValue();
	private GameFloatValue   m_AvatarSpeed = new GameFloatValue();
    private Avatar           m_Avatar;
	private InputMap         m_Input;
	private InputAxis2D      m_MoveInput;

	private Vector3          m_PrevPosition;
	private Vector2          m_PrevMove;

    public float _minSpeedaudio = 1.5f;
	
	private SmoothFloat      m_SmoothSpeed = new SmoothFloat(3.5f, 0.0f);
	private SmoothFloat      m_PadActivity = new SmoothFloat(0.9f, 0.0f);
	
	private float            m_CurrentValue;

    private float _timeMoving = 0.0f;

	

    private void Start()
    {
        ConnectReference(ref m_Input);
        m_MoveInput = m_Input.GetInput<InputAxis2D>("Move");
        m_Avatar = GetComponentInParent<Avatar>();
    }

	
	private void  OnDisable()
	{
		if (Singleton<MusicSync>.Exists)
		{
			m_AvatarPlusPadSpeed.Value = 0.0f;
            m_AvatarSpeed.Value = 0.0f;
		}

    }
	
	private void  Update()
	{
		if (SyncController != null)
		{
			float  delta = Time.deltaTime;
			
			// Returning here also leaves m_PrevPosition and m_PrevMove unchanged, so the first
			// frame after resuming measures change since the last sampled frame.
			if (delta <= 0.001f || Singleton<ScreenOverlayManager>.Instance.IsScreenPartiallyCovered)
			{
				m_AvatarPlusPadSpeed.Value = 0.0f;
                m_AvatarSpeed.Value = 0.0f;
				return;
			}
			
			if( m_Avatar)
			{
				
				Vector3   position = m_Avatar.EyePosition;
				Vector2   move     = m_MoveInput.Value;
				
				// On the first sampled frame m_PrevPosition is still zero, so the displacement is
				// the eye's full distance from the world origin.
				Vector3   displacement   = position - m_PrevPosition;
				// Stick activity is the change in input, not its size, so a stick held steady adds
				// nothing; going from (0,0) to (1,0) in 0.02 s gives a rate of 50.
				Vector3   moveDifference = move     - m_PrevMove;
				
				float     moveSpeed = moveDifference.magnitude / delta;
				float     avatarSpeed = displacement.magnitude / delta;
				
				m_PrevPosition = position;
				m_PrevMove = move;
				
				m_SmoothSpeed.SetAndUpdate(delta, avatarSpeed);
				m_PadActivity.SetAndUpdate(delta, moveSpeed);
				
				// With the default curves and scale, a smoothed speed of 0.4 and a pad activity of
				// 0.3 give 100 × (0.4 + 0.3) = 70.
				m_CurrentValue = m_FinalScale * (m_ResultBySpeed.Evaluate(m_SmoothSpeed.Value) + m_ResultByPadActivity.Evaluate(m_PadActivity.Value));
				
				m_AvatarPlusPadSpeed.Value = m_CurrentValue;
                m_AvatarSpeed.Value = avatarSpeed;
                // _timeMoving counts seconds of unbroken movement above _minSpeedaudio and resets
                // on any frame at or below it; this count, not the raw speed, is what
                // m_AvatarSpeed holds once the frame ends.
                if (avatarSpeed > _minSpeedaudio)
                {
                    _timeMoving = _timeMoving + Time.deltaTime;
                }
                else
                {
                    _timeMoving = 0.0f;
                }

                m_AvatarSpeed.Value = _timeMoving;
			}
		}
	}
	
}
