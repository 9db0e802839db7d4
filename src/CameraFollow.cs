using UnityEngine;
using Discord;

/// <summary>
/// Camera follow a target smoothly.
/// </summary>
public class CameraFollow : MonoBehaviour
{
	public	float	m_DesiredDistance = 10.0f;
	public	float	m_DesiredHeight = 15.0f;
	public	float	m_DesiredTargetHeight = 7.5f;
	public	float	m_PositionDamping = 0.1f;
	public	float	m_OrientationDamping = 0.1f;
	public	float	m_LeftRightSpeed = 30.0f;
	public	float	m_UpDownSpeed = 30.0f;

	// Camera target
	private		Vector3	m_Target;

	private		float	m_CurrentScale;

	/// <summary>
	/// m_CurrentScale must be set before GetTargetPoint runs, so scale is refreshed first.
	/// </summary>
	void Start()
	{
		// Init
		Initialise();
	}

	/// <summary>
	/// Init to be called externally when required
	/// </summary>
	public void Initialise()
	{
		UpdateScale();

		// Find first target
		m_Target	= GetTargetPoint();
	}

	/// <summary>
	/// Update logic - camera chases desired position / angle to give a SMOOTH follow
	/// </summary>
	void Update()
	{
		UpdateScale();

		// Camera input is added as an offset from the desired position, then the whole delta is
		// damped, so the camera drifts back once input stops.
		Vector3 deltaVector	= GetDesiredPosition() - Camera.main.transform.position;

		float	x	= Input.GetAxis( "HorizontalCamera" );
		float	y	= Input.GetAxis( "VerticalCamera" );

		Vector3	right	= Camera.main.transform.right;
		Vector3	up		= Camera.main.transform.up;

		// With scale 1, speed 30 and full axis input, this is 150 units per second before damping;
		// the damping of 0.1 cuts each frame's step to 15 units per second.
		deltaVector		-= right * x * 5.0f * m_CurrentScale * m_LeftRightSpeed * Time.deltaTime;
		deltaVector		+= up * y * 5.0f * m_CurrentScale * m_UpDownSpeed * Time.deltaTime;

		deltaVector		*= m_PositionDamping;

		// Move the camera
		Camera.main.transform.position			+= deltaVector;

		// The look target eases toward the point by the orientation damping each frame, so a 10
		// unit jump closes by 1 unit in the first frame at 0.1.
		deltaVector		= GetTargetPoint() - m_Target;

		deltaVector		*= m_OrientationDamping;

		// Move the target
		m_Target		+= deltaVector;

		// Turn to face desired target
		Camera.main.transform.LookAt( m_Target );
	}

	/// <summary>
	/// Updates the scale.
	/// </summary>
	private void UpdateScale()
	{
		Scaler scaler	= GetComponent<Scaler>();
		if( scaler != null )
		{
			m_CurrentScale	= scaler.GetScale();
		}
		else
		{
			m_CurrentScale	= 1.0f;
		}
	}

	/// <summary>
	/// Returns the target point.
	/// </summary>
	private Vector3 GetTargetPoint()
	{
		Vector3	targetPoint	= transform.position;
		targetPoint		+= VectorUtils.up3 * m_CurrentScale * m_DesiredTargetHeight;

		return targetPoint;
	}

	/// <summary>
	/// Returns the desired position.
	/// </summary>
	private Vector3 GetDesiredPosition()
	{
        // Get the current vector from the bubble man to the camera
        // Remove any height difference so we're on the same height plane
		Vector3	vectorToCamera	= Camera.main.transform.position - transform.position;
        // Flattening keeps the distance horizontal; if the camera sits straight above the target
        // the magnitude is zero and the division yields NaN.
        vectorToCamera[ 1 ] = 0.0f;

        // Calculate desired distance by multipliying the static distance value by the man's current scale
        float desiredDistance = m_DesiredDistance * m_CurrentScale;

        // The desired position is the target position plus the vector to the camera but of the desired distance
		Vector3	desiredPosition	= transform.position + vectorToCamera * desiredDistance / vectorToCamera.magnitude;
        
        // It's now dealing with our height so that the camera is elevated a fixed amount above the man
        desiredPosition[ 1 ] = transform.position[ 1 ] + m_DesiredHeight * m_CurrentScale;

		// Done
		return desiredPosition;
	}
}
