/*
 * An orbit camera: each frame it keeps a target position inside a flat distance band around a
 * smoothed focus point, and turns that position around the focus by look input in the gravity
 * orientation's local frame. It then smooths the position, aims at the focus and corrects for
 * collisions. ValidateReferences is called from Start and again at the top of every UpdateState
 * until the gravity orientation and input map both connect. After that, claim and release
 * callbacks fetch or clear the "Look" axis. OnCameraActivation seeds the smoothers from the
 * manager's current camera state. UpdateState does nothing while paused or while the input map is
 * unclaimed.
 */
using UnityEngine;

using Discord;

public class ThirdPersonCamera : CameraMonoBehaviour
{
	// ----------------------------------------------

	private bool					m_valid;

	private InputAxis2D 			m_LookInput;

	private InputMap 				m_InputSet;

	GravityOrientation				m_orientation;

	[HorizontalLine("---Basic Params", 3f)]
	public LayerMask				m_RaycastTestSet;

	// ----------------------------------------------
	
	private float					m_timeSincePitchInput					= float.MaxValue;
	private float					m_timeSinceSpinInput					= float.MaxValue;

	// ----------------------------------------------

	private	SmoothPosition			m_SmoothCameraPosition					= new SmoothPosition(3f);
	private Vector3					m_TargetCameraPosition;
	private SmoothPosition			m_SmoothFocusPosition					= new SmoothPosition(3f);

	// ----------------------------------------------

	public float					m_XInputScale							= 3f;
	public float					m_YInputScale							= 2f;

	public float					m_FieldOfViewDegs						= 60f;

	public float					m_CameraMoveRate						= 4f;
	public float					m_FocusTrackingRate						= 1f;
	[Range(0f, 1f)]
	public float					m_Syrup									= 1f;

	[HorizontalLine("---Motion Limits", 3f)]
	public float					m_pitchSettleAngleDegs					= 10f;
	public float					m_pitchMaxDegs							= 55f;
	public float                    m_pitchMinDegs							= -75f;
	public float					m_OuterDistance							= 15f;
	public float					m_InnerDistance							= 5f;

// ----------------------------------------------------------------------
// PRIVATE
// ----------------------------------------------------------------------

	protected void OnClaimed(PlayerSession player)
	{
		m_LookInput = m_InputSet.GetInput<InputAxis2D>("Look");
	}

	protected void OnReleased()
	{
		m_LookInput = null;
	}

	/// <summary>
	/// The `&amp;=` does not short-circuit, so both connection attempts run on every pass. The
	/// callbacks are registered on the first pass where both succeed, after which m_valid stays
	/// true and this body is skipped.
	/// </summary>
	private void ValidateReferences()
	{
		if (!m_valid)
		{
			bool valid = true;

			valid &= this.ConnectOrAddReference<GravityOrientation>(ref m_orientation);
			valid &= this.ConnectReference(ref m_InputSet);

			if (valid)
			{
				m_InputSet.AddPlayerCallbacks(new PlayerDelegate(OnClaimed), new VoidDelegate(OnReleased));
			}

			m_valid = valid;
		}
	}

	private void Start()
	{
		ValidateReferences();
	}

	public override void OnCameraActivation()
	{
		// The view's focus follow: activation can come with the claim, before Start has connected
		// the input map.
		FocusFollow.UpdateFocusData();

		transform.position = Manager.CameraState.Position;
        transform.rotation = Manager.CameraState.m_Rotation;

		// Seeds the focus InnerDistance ahead along the view, at the near edge of the distance
		// band, so the first frame does not jump.
		m_SmoothFocusPosition.SetNow(transform.position + transform.rotation.Forward() * m_InnerDistance);
		
		m_SmoothCameraPosition.SetNow(transform.position);
		m_TargetCameraPosition = transform.position;
	}

	public override void UpdateState()
	{
		ValidateReferences();

		if (PauseManager.IsGamePaused)
        {
            return;
        }
    
		if (m_valid && m_InputSet.IsClaimed)
		{
			m_InputSet.Player.FocusFollow.UpdateFocusData();

			m_SmoothCameraPosition.SetTrackingRate(m_CameraMoveRate * m_Syrup);
            m_SmoothFocusPosition.SetTrackingRate(m_FocusTrackingRate * m_Syrup);

            Vector3 FocusPosition = m_InputSet.Player.FocusFollow.Position;
            
            m_SmoothFocusPosition.Value = FocusPosition;
            m_SmoothFocusPosition.Update(Time.deltaTime);
            FocusPosition = (Vector3)m_SmoothFocusPosition;

			// Max and Min keep the clamp range ordered even if the two limits are swapped in the
			// inspector. For example, max -75 and min 55 still give a range of -75° to 55°, in
			// radians.
			float pitchMaxAngle = Mathf.Deg2Rad * Mathf.Max(m_pitchMaxDegs, m_pitchMinDegs);
			float pitchMinAngle = Mathf.Deg2Rad * Mathf.Min(m_pitchMaxDegs, m_pitchMinDegs);

			// Starts from last frame's unsmoothed target, not the smoothed position, so smoothing
			// lag does not feed back into the orbit.
			Vector3 pos = m_TargetCameraPosition;
            Quaternion rot = transform.rotation;

            float deltaSpin = m_LookInput.Value.x * Time.deltaTime * m_XInputScale;
			float deltaPitch = -m_LookInput.Value.y * Time.deltaTime * m_YInputScale;

			if (Mathf.Abs(deltaSpin) > 0.00001f)
            {
                m_timeSinceSpinInput = 0f;
            }
            else
            {
                m_timeSinceSpinInput += Time.deltaTime;
            }

            if (Mathf.Abs(deltaPitch) > 0.00001f)
            {
                m_timeSincePitchInput = 0f;
            }
            else
            {
                m_timeSincePitchInput += Time.deltaTime;
            }

			Vector3 projectedDiff = VectorUtils.ProjectOntoPlane(FocusPosition - m_TargetCameraPosition, m_orientation.LocalUp);
			// Example: a flat offset of 20 with a focus radius of 2 gives 18. That is above an
			// outer distance of 15, so the camera is pushed 3 toward the focus. A result of 3 with
			// an inner distance of 5 pulls it back by 2.
			float flatDistance = Mathf.Max(0f, projectedDiff.magnitude - FocusFollow.Radius); // Flatten the distance check; it's easier to read, as down and up don't matter as much

			if (flatDistance > m_OuterDistance) // Focus is too far, push camera forward
			{
				float diff = flatDistance - m_OuterDistance;
				Vector3 change = projectedDiff.normalized * diff;
					
				pos += change;
			}
			else if (flatDistance < m_InnerDistance) // Focus is too close, pull camera back
			{
				float diff = m_InnerDistance - flatDistance;
				Vector3 change = projectedDiff.normalized * -diff;
					
				pos += change;
			}
			// Converts the offset into the orientation's local frame and reads its spin and pitch.
			// It adds the input and clamps the pitch, then rebuilds the direction at the same
			// length, so only the angles change.
			Vector3 local = pos - FocusPosition;
						
			Vector3 nextLocal = m_orientation.World2Local * local;
			float distance = local.magnitude;
					
			nextLocal = nextLocal.normalized;
					
			float spin = 0f, pitch = 0f;
			MathUtils.CalcAnglesFromDir(nextLocal, ref spin, ref pitch);
			spin += deltaSpin;
			pitch += deltaPitch;
					
			pitch = Mathf.Clamp(pitch, pitchMinAngle, pitchMaxAngle);
					
			Vector3 targetDirection = MathUtils.CalcDirFromAngles(spin, pitch);
					
			nextLocal = m_orientation.Local2World * targetDirection;
			pos = FocusPosition + (nextLocal * distance);
			// Stores the unsmoothed result as next frame's starting point before it is passed
			// through the smoother.
			m_TargetCameraPosition = pos;
			m_SmoothCameraPosition.Value = pos;
			m_SmoothCameraPosition.Update(Time.deltaTime);
			
			pos = (Vector3)m_SmoothCameraPosition;
			
			rot = Quaternion.LookRotation((FocusPosition - pos).normalized, m_orientation.LocalUp);
			
			// Collision correction may move pos and change rot. It works from a point 0.5 above
			// the focus along the local up.
			CorrectForCollisions(FocusPosition + m_orientation.LocalUp * 0.5f, ref pos, ref rot, m_RaycastTestSet, 0.5f);
			
			transform.rotation = rot;
			transform.position = pos;
		
			ApplyState(pos, m_orientation.LocalUp, m_FieldOfViewDegs);
			
		}
	}
}
