/*
 * Runs a pit that sucks in a rigidbody and later throws it upward. A body staying in the trigger
 * starts SuckRigidBody, which records the body and hands it to the BodyAttractor. If the body
 * belongs to an avatar, the pit listens for that avatar's Jump event and moves the view to a focus
 * camera placed above the pit. The public Spit releases the body with an upward velocity change,
 * and can also push every body in the sphere. BlowRigidBody then runs the blow volume for
 * m_BlowDuration before restoring suction. A jump cancels suction and switches the pit off for
 * m_CancelDuration.
 */
using UnityEngine;
using System.Collections;

using Discord;
using UnityEngine.Events;


public class WindPit : MonoBehaviour 
{
    public float m_SuckDuration = 3;
    public float m_BlowDuration = 1;
    public WindVolume m_SuckVolume = null;
    public WindVolume m_BlowVolume = null;
    public float m_ImpulseStrength = 5;
    public float m_CancelTime = 1;
    public BodyAttractor m_BodyAttractor = null;
    public float m_DropBubbleTime = 1;
    public bool m_SingleObject = true;
    public Rigidbody m_SuckedBody = null;
    public bool m_IgnoredOwned = false;
    public ParticleSystem m_SuckEffect = null;
    public ParticleSystem m_SuckBurstEffect = null;
    public ParticleSystem m_BlowBurstEffect = null;
    public float m_CancelDuration = 1;
    public float m_DisabledControlDuration = 2.0f;
    public float m_CamDistance = 3.0f;
    public CameraMonoBehaviour m_FocusCamera = null;
    public float m_BlendInTime = 0.5f;
    public float m_BlendOutDelayTime = 0.4f;
    public float m_BlendOutTime = 0.4f;
    /// <summary>
    /// Layers that the focus camera's sphere cast tests when the camera is placed.
    /// </summary>
    public LayerMask m_RaycastTestSet;

    private GameEvent m_SuckStart = new GameEvent();
    private GameEvent m_BlowStart = new GameEvent();
    private GameEvent m_BlowFinish = new GameEvent();
    private GameEvent m_SpitPrepare = new GameEvent();
    private GameEvent m_Spit = new GameEvent();
    private GameEvent m_CancelSuck = new GameEvent();

    private Avatar m_Avatar = null;
    private SphereCollider m_Collider = null;
    /// <summary>
    /// Delay handed to StopFocussing's Invoke. Callers set it just before UpdateAvatar(null): zero
    /// to switch back at once on cancel or disable, and m_BlendOutDelayTime after a spit or blow.
    /// </summary>
    private float m_BlendOutDelayTimeToUse = 0.0f;

    void Awake()
    {
        m_Collider = GetComponent<SphereCollider>();
    }

    void OnEnable()
    {
        // Nothing is reset until the game has booted.
        if (BootLoader.Booted)
        {
            // Returns the pit to its idle sucking state: suction and attractor on, blow volume
            // off, and no body held.
            m_SuckVolume.gameObject.SetActive(true);
            m_BlowVolume.gameObject.SetActive(false);
            m_BodyAttractor.gameObject.SetActive(true);
            m_SuckedBody = null;

            if (m_SuckEffect)
            {
                m_SuckEffect.gameObject.SetActive(true);
                var emission = m_SuckEffect.emission;
                emission.enabled = true;
                m_SuckEffect.Play();
            }
        }
    }

    void OnDisable()
    {
        if (BootLoader.Booted)
        {
			m_BlendOutDelayTimeToUse = 0;
			// Drops the avatar's Jump listener and returns the camera with no delay.
			UpdateAvatar(null);
            m_SuckedBody = null;
        }
    }

    /// <summary>
    /// Switches off suction, blowing, the attractor and the suck particles for m_CancelDuration
    /// seconds, then restores the idle state. OnTriggerStay only sucks while the attractor is
    /// active, so nothing is caught during that time.
    /// </summary>
    IEnumerator DisableAttractorWaitAndEnable()
    {

        if (m_SuckEffect)
        {
            var emission = m_SuckEffect.emission;
            emission.enabled = false;
        }
        m_SuckVolume.gameObject.SetActive(false);
        m_BlowVolume.gameObject.SetActive(false);
        m_BodyAttractor.gameObject.SetActive(false);

        yield return YieldUtils.Seconds(m_CancelDuration);

        m_SuckVolume.gameObject.SetActive(true);
        m_BlowVolume.gameObject.SetActive(false);
        m_BodyAttractor.gameObject.SetActive(true);

        if (m_SuckEffect)
        {
            var emission = m_SuckEffect.emission;
            emission.enabled = true;
        }
    }

    void OnPlayerJump()
    {
        // Cancelling comes first because its StopAllCoroutines would otherwise stop the coroutine
        // started on the next line.
        CancelSucking();

        StartCoroutine(DisableAttractorWaitAndEnable());
    }

    private void CancelSucking()
    {
        m_BlendOutDelayTimeToUse = 0;
        UpdateAvatar(null);
        m_BodyAttractor.AttractBody(null);
        m_SuckedBody = null;
        // Stops any running SuckRigidBody or BlowRigidBody, so neither one later signals an event
        // or restores state.
        StopAllCoroutines();
        m_CancelSuck.Signal();

        var animator = GetComponent<Animator>();
        if (animator)
        {
            animator.CrossFade("Idle", 0.1f);
        }
    }

    private void UpdateAvatar(Avatar avatar)
    {
        // Unhooks the previous avatar before switching. This keeps at most one avatar's Jump event
        // hooked and pairs each StartFocussing with a StopFocussing.
        if (m_Avatar != null)
        {
            EventManager.Ignore("Jump", m_Avatar.gameObject, OnPlayerJump);
            StopFocussing();
        }
        m_Avatar = avatar;
        if (m_Avatar != null)
        {
            EventManager.Listen("Jump", m_Avatar.gameObject, OnPlayerJump);
            StartFocussing();
        }
    }

    void OnTriggerStay(Collider col)
    {
        // Sucking is allowed when nothing is held, or when a player arrives while a non-player is
        // held, in which case the player takes the held object's place.
        bool canSuck = m_SuckedBody == null || (col.CompareTag("Player") && !m_SuckedBody.CompareTag("Player"));
        // The attractor check lets the cancel period in DisableAttractorWaitAndEnable block new
        // sucks.
        if (canSuck && m_BodyAttractor.isActiveAndEnabled)
        {
            // When m_IgnoredOwned is set, owned bubbles are left alone.
            if (m_IgnoredOwned && col.CompareTag("Bubble"))
            {
                var bubble = col.GetComponentInChildren<Bubble>();
                if (bubble && bubble.m_Owned)
                {
                    return;
                }
            }

			var body = col.GetComponentInChildren<Rigidbody>();
			if (body != null)
            {
				// StartCoroutine runs SuckRigidBody up to its first yield at once, so m_SuckedBody
				// is already set and canSuck turns away other non-players on later physics steps.
				StopAllCoroutines();
                StartCoroutine(SuckRigidBody(body));
            }
        }
    }

    IEnumerator SuckRigidBody(Rigidbody body)
    {
		if (m_SuckBurstEffect)
        {
            m_SuckBurstEffect.Play();
        }

        if (m_SuckEffect)
        {
            var emission = m_SuckEffect.emission;
            emission.enabled = false;
        }

        m_SuckStart.Signal();

        // In single-object mode, suction is switched off while one body is held.
        if (m_SingleObject)
        {
            m_SuckVolume.gameObject.SetActive(false);
        }

        m_SuckedBody = body;
        // This is null for a body with no Avatar parent, in which case the call only releases any
        // previous avatar.
        UpdateAvatar(body.GetComponentInParent<Avatar>());
        m_BodyAttractor.AttractBody(m_SuckedBody);
		yield return YieldUtils.Seconds(m_SuckDuration);

        // This coroutine only signals; the body stays held until Spit is called.
        m_SpitPrepare.Signal();
    }

    IEnumerator BlowRigidBody(Rigidbody body)
    {
        if (m_BlowBurstEffect)
        {
            m_BlowBurstEffect.Play();
        }

        m_SuckVolume.gameObject.SetActive(false);

        yield return YieldUtils.Seconds(m_BlowDuration);

        m_BlowFinish.Signal();

        m_SuckVolume.gameObject.SetActive(true);

        m_BlowVolume.gameObject.SetActive(false);

        // After Spit, m_Avatar is already null, so this call only stops focusing if an avatar was
        // attached since then.
        m_BlendOutDelayTimeToUse = m_BlendOutDelayTime;
        UpdateAvatar(null);

        // Clearing the held body lets OnTriggerStay accept a new body.
        m_SuckedBody = null;

        if (m_SuckEffect)
        {
            var emission = m_SuckEffect.emission;
            emission.enabled = true;
        }
    }

	Vector3 GetColliderPosition()
	{
		// The collider centre is in local space, so scaling it by world scale gives a world
		// offset. For example, a centre y of 1 at scale 2 puts the sphere 2 units above the pit.
		return transform.position + new Vector3(
			m_Collider.center.x * transform.lossyScale.x,
			m_Collider.center.y * transform.lossyScale.y,
			m_Collider.center.z * transform.lossyScale.z);
	}

    //actually let it go
    public void Spit()
    {
        m_Spit.Signal();
        m_BlowStart.Signal();

		if (m_SuckedBody != null && m_SuckedBody.CompareTag("Bubble"))
        {
            Bubble bubble = m_SuckedBody.GetComponent<Bubble>();
            if (bubble != null)
            {
                // The bubble's drop deadline is set m_DropBubbleTime seconds from now, which is
                // Time.time + 1 by default.
                bubble.m_DropDeadline = Time.time + m_DropBubbleTime;
            }
        }

        int count = 0;
        if (m_Avatar != null)
        {
            // The avatar is switched to flying and loses control for m_DisabledControlDuration, 2
            // seconds by default, before the push.
            m_Avatar.State.Enable(AvatarStateFlag.Flying);
            m_Avatar.DisableControl(m_DisabledControlDuration);
        }

        m_BlendOutDelayTimeToUse = m_BlendOutDelayTime;

        // Releases the avatar using the delayed blend-out set just above.
        UpdateAvatar(null);



        // The body is released from the attractor before the push, so it is no longer pulled back.
        m_BodyAttractor.AttractBody(null);

        if (m_SuckedBody != null)
        {
            // VelocityChange ignores mass, so every body gets the same upward speed along the
            // attractor's up axis: 5 units per second by default.
            m_SuckedBody.AddForce(m_BodyAttractor.transform.up * m_ImpulseStrength, ForceMode.VelocityChange);
            ++count;
        }

        if (!m_SingleObject && m_Collider != null)
        {
            int found = 0;
			// The radius is scaled by the x world scale: radius 0.5 at scale 4 searches 2 units.
			var colliders = PhysicsUtils.OverlapSphereNonAlloc(GetColliderPosition(), m_Collider.radius * transform.transform.lossyScale.x, out found);
			for (int i = 0; i < found; ++i)
            {
				var col = colliders[i];
                var body = col.GetComponent<Rigidbody>();
                // Skips the held body, which has already been pushed.
                if (body != null && !ReferenceEquals(body, m_SuckedBody))
                {
                    body.AddForce(m_BodyAttractor.transform.up * m_ImpulseStrength, ForceMode.VelocityChange);
                    ++count;
                }
            }
        }

		m_BlowVolume.gameObject.SetActive(true);
        
        // The blow phase runs whether or not a body was held.
        StartCoroutine(BlowRigidBody(m_SuckedBody));
    }

    private void RealStopFocussing()
    {
        // Hands the view back to the play camera, starting from the focus camera's pose and
        // blending over m_BlendOutTime.
        BubblesGame.BubblesInstance.GetPlayInstance().SwitchToPlayCamera(
                    m_FocusCamera.transform.position,
                    m_FocusCamera.transform.rotation,
                    m_BlendOutTime);
    }
    private void StopFocussing()
    {
        // Invoke delays the camera switch by m_BlendOutDelayTimeToUse seconds.
        Invoke("RealStopFocussing", m_BlendOutDelayTimeToUse);
    }

    private void StartFocussing()
    {
        Camera cam = BubblesGame.BubblesInstance.GetPlayInstance().View.GetMainCamera();

        if (cam)
        {
            //minimum camera requirements:
            //the camera must be with m_CamDistance of the delta position
            //the camera must be above the windpit by at least m_CamDistance

            Vector3 worldCamPos = cam.transform.position;
            // Splits the offset to the main camera into a height along the pit's up axis and a
            // horizontal part.
            Vector3 toCam = worldCamPos - transform.position;
            Vector3 up = transform.up;

            float heightDifference = Vector3.Dot(toCam, up);
            Vector3 horizontal = toCam - heightDifference * up;

            float distToCam = horizontal.magnitude;
            // Rescales the horizontal part to length m_CamDistance: a horizontal length of 6 with
            // a distance of 3 is scaled by 0.5.
            if (distToCam > 0.1f)
            {
                //then it's safe to normalise
                horizontal *= (m_CamDistance / distToCam);
            }
            else
            {
                //then the camera is at the same horizontal position as the windpit, so we'll fake it and set the new horizontal to the forwards of the windpit
                horizontal = transform.forward * m_CamDistance;
            }


            RaycastHit hit;
            // The cast starts m_CamDistance above the pit and runs horizontally toward the main
            // camera's side with radius 0.4, ignoring triggers.
            var rayStart = transform.position + up * m_CamDistance;
            bool isColliding = Physics.SphereCast(rayStart, 0.4f, horizontal.normalized, out hit, m_CamDistance, m_RaycastTestSet.value, QueryTriggerInteraction.Ignore);

            //add a little radius, otherwise the player in the picture vaults forwards, making it look as if they jumped when they didn't.

            if (isColliding)
            {
                // Shortens the offset to the hit distance, so a hit at 1.5 with a distance of 3
                // halves it.
                horizontal *= (hit.distance / m_CamDistance);
            }

			// The focus camera sits m_CamDistance above the pit and up to m_CamDistance out to the
			// side, on the side where the main camera was.
			m_FocusCamera.transform.position = transform.position + up * m_CamDistance + horizontal;
            

            BubblesGame.BubblesInstance.GetPlayInstance().View.SwitchCamera(m_FocusCamera, m_BlendInTime);
        }
    }
}
