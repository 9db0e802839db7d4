/*
 * Moves the rigidbody on m_Eye from input along camera-relative horizontal directions and pulls it
 * toward a point above the floor beneath m_AttractorMan. Update turns the axes into
 * m_DesiredVelocity. FixedUpdate steers the body toward that velocity with a capped change per
 * step, then raycasts down for the floor. On losing or regaining the floor it calls ShapeMorpher,
 * and it hands the point below the eye and the desired velocity to the attractor's
 * ControllerBehaviour.
 */
using UnityEngine;
using Discord;

public class BallController : MonoBehaviour
{

    public float            m_MaxAcceleration       = 5.0f;
    public  float           m_MaxVelocity           = 5.0f;
    public  float           m_FollowForce           = 1.0f;
    public  float           m_FollowRange           = 5.0f;
    public  float           EyeHeight               = 6f;
            float           RaycastMultiplier       = 2f;
            Rigidbody       m_Body;
    public  GameObject      m_Eye;
            Vector3         m_DesiredVelocity       = VectorUtils.zero3;
    public  GameObject      m_AttractorMan;
    public  bool            m_Debug;
            bool            m_OffFloor;
    public  bool            m_isChaserDemo;
            bool            m_holdingA              = false;

    void Start()
    {
        // FixedUpdate returns early while this is null, so m_Eye must carry a Rigidbody.
        m_Body = m_Eye.GetComponent<Rigidbody>();
    }
	void Update()
    {
        float    vAxis = Input.GetAxis("Vertical");
        float    hAxis = Input.GetAxis("Horizontal");

	    if (m_Debug)
        {
	        vAxis = 1;
	        hAxis = 0;
	    }

	    Vector3 camForward = Camera.main.transform.forward;
	    // Zeroing y and renormalizing keeps movement horizontal and at full speed when the camera
	    // is tilted up or down.
	    camForward[1] = 0;
	    camForward = camForward.normalized;

	    Vector3 camRight = (Camera.main.transform.right);
	    camRight[1] = 0;
	    camRight = camRight.normalized;

	    if (m_isChaserDemo)
	    {
	        // In chaser demo mode the vertical axis adds nothing, so only the horizontal axis
	        // below moves the ball.
	        m_DesiredVelocity = camForward * vAxis * 0;
	    }
        if (!m_isChaserDemo)
        {
	        m_DesiredVelocity = camForward * vAxis * m_MaxVelocity;
        }
	    m_DesiredVelocity += camRight * hAxis * m_MaxVelocity;
	}

    void FixedUpdate () 
    {
        if (m_Body == null)
        {
            return;
        }
        // The desired velocity has no vertical part, so this difference also works against any
        // vertical velocity.
        Vector3 accel  = m_DesiredVelocity - m_Body.velocity;

        if (accel.magnitude > 0.001f)
        {
            // With m_MaxAcceleration 5 and a 0.02 s step, max is 0.1; a difference of 2 gives
            // multiplier 0.05, so at most 0.1 of velocity change is applied per step.
            float   max = m_MaxAcceleration * Time.fixedDeltaTime;
            float   multiplier = (Mathf.Min(accel.magnitude, max) / accel.magnitude);
            accel *= multiplier;
        }

        m_Body.AddForce(accel.x, accel.y, accel.z, ForceMode.VelocityChange);

	    float   scale = 1.0f;
	    // Falls back to a scale of 1 when the attractor has no Scaler, and the scale multiplies
	    // both eye height and follow force.
	    Scaler  scaler = m_AttractorMan.GetComponent<Scaler>();
	    if (scaler != null)
	    {
	        scale = scaler.GetScale();
	    }

	    float   eyeHeight = scale * EyeHeight;

		RaycastHit info;

		LayerMask mask = ~( (1 << LayerMask.NameToLayer("Bubble")) | (1 << LayerMask.NameToLayer("Trigger")));

		// The ray reaches twice the scaled eye height and ignores the Bubble and Trigger layers,
		// so bubbles do not count as floor.
		bool hitFloor = Physics.Raycast(m_Eye.transform.position, VectorUtils.down3, out info,	eyeHeight * RaycastMultiplier, mask.value);
		Vector3 targetPosition = m_AttractorMan.transform.position;

        m_holdingA = Input.GetButton("Fire1");

		if (hitFloor)
		{
		    // Example: eye at y 10 and hit distance 4 give floor 6, and with eye height 6 the
		    // target y is 12.
		    float floorY = m_Eye.transform.position.y - info.distance;
		    float targetY = floorY + eyeHeight;
		    targetPosition.y = targetY;
		    // Runs only on the first grounded step after an airborne one, so becomeAttractive is
		    // not repeated every step.
		    if (m_OffFloor == true)
		    {
		        this.GetComponent<ShapeMorpher>().becomeAttractive();
		        m_OffFloor = false;
		    }
		}

        Vector3 followDirection = targetPosition - m_Eye.transform.position;
        // Airborne without Fire1 held, the vertical pull is dropped and becomeUnattractive runs on
        // every such step; holding Fire1 keeps the full pull toward the attractor's own position.
        if (!hitFloor && !m_holdingA)
        {
            followDirection[1] = 0;
            this.GetComponent<ShapeMorpher>().becomeUnattractive();
            m_OffFloor = true;
        }
        // The pull grows with distance and is applied as a velocity change on each physics step.
        followDirection *= m_FollowForce * scale;
        m_Body.AddForce(followDirection.x, followDirection.y, followDirection.z, ForceMode.VelocityChange);

        ControllerBehaviour attractorController = m_AttractorMan.GetComponent<ControllerBehaviour>();
        if (attractorController != null)
        {
        	Vector3 eyePosition = m_Eye.transform.position;
        	// The target handed to the attractor sits one eye height below the eye.
        	eyePosition.y -= eyeHeight;
            attractorController.FollowTarget(eyePosition, m_DesiredVelocity);
        }
    }
}
