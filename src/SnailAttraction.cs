/*
 * Lifts a rigidbody and draws it toward a player avatar while that avatar is in its attracting
 * state, and drives a note-stepped RTPC from the motion. OnCollect records the avatar and starts a
 * fixed-step coroutine that decides each step whether to attract. While attracting, the body
 * floats to m_MaxHeight above the eyes, is pulled toward a point in front of the camera, and is
 * spun and righted. UpdateAttracting toggles gravity, particles and events, and keeps feeding the
 * RTPC for m_AudioTail seconds after attraction ends.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnailAttraction : MonoBehaviour
{
    public Rigidbody m_Body;
    public float m_FloatMaxVel = 2;
    public float m_MaxHeight = 10;
    public float m_MaxDistance = 10;
    public float m_GracePeriod = 2.0f;
    /// <summary>
    /// Evaluated with the seconds since the attract coroutine started.
    /// </summary>
    public AnimationCurve m_SpinCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public Vector3 m_SpinStrength = VectorUtils.up3;
    public ForceMode m_SpinMode = ForceMode.VelocityChange;
    public float m_ReorientateSpeed = 1;
    public float m_AttractMaxVel = 1;
    public Vector3 m_AttractOffset = VectorUtils.forward3;
    public ParticleSystem m_Particles;
    public GameObject m_EnableOnMaxHeight;
    public GameObject m_DisableOnMaxHeight;
    public float m_AttractToMinHeight = 1.0f;
    public float m_AttractToVel = 1.5f;
    public float m_AttractToGain = 5.0f;
    public float m_AttractToMaxForce = 20.0f;
    /// <summary>
    /// Upper end of the RTPC input range given to ScaleRiseRtpc; the distance modes also use it as
    /// their reach.
    /// </summary>
    public float m_MaxDistanceAudio;
    public float m_AudioTail = 1.0f;
    public AudioRtpcType m_AudioRtpcType = AudioRtpcType.Height;

    public List<ScaleRise> m_ScaleRises = new List<ScaleRise>();
    public string m_RiseRtpc = string.Empty;
    

    private GameEvent m_OnAttractStart = new GameEvent();
    private GameEvent m_OnAttractStop = new GameEvent();
    private GameEvent m_OnMaxHeight = new GameEvent();

    private Avatar m_Avatar;
    private bool m_IsAttracting = false;
    private bool m_MaxHeightTriggered = false;
    private SoundObject m_SoundObject = null;
    private ScaleRiseRtpc m_riseRtpc;
    /// <summary>
    /// Time attraction ended; 0 means no audio tail is running.
    /// </summary>
    private float m_timeStopAttracting = 0;
    /// <summary>
    /// Phase accumulator for the DistanceAndSin mode, reset whenever attraction starts.
    /// </summary>
    private float m_timeAttracting = 0;

    public enum AudioRtpcType
    {
        Height,
        Distance,
        DistanceAndJump,
        DistanceAndSin,
        DistanceAndRamp,
    };

    private void OnDisable()
    {
        ImmediatelyLeavePlayer();
    }

    private void OnEnable()
    {
        // The rise RTPC is built only once, so enabling the component again reuses it.
        if (m_riseRtpc == null)
        {
            m_SoundObject = GetComponentInParent<SoundObject>();
            m_riseRtpc = new ScaleRiseRtpc();

            foreach (ScaleRise rise in m_ScaleRises)
            {
                // An empty down list becomes the up list reversed, for example "a;b;c" becomes
                // "c;b;a", with the trailing separator removed.
                if (rise.m_NotesDown == null || rise.m_NotesDown == string.Empty)
                {
                    string[] brokenUp = rise.m_Notes.Split(';');
                    Array.Reverse(brokenUp);

                    string tempString = string.Empty;
                    foreach (string note in brokenUp)
                    {
                        tempString += note;
                        tempString += ";";
                    }
                    tempString = tempString.Remove(tempString.Length - 1);
                    rise.m_NotesDown = tempString;
                }
            }

            m_riseRtpc.Initialise(m_RiseRtpc, m_SoundObject, 0, m_MaxDistanceAudio, m_ScaleRises);
        }
    }

    private void OnCollect(GameObject playerObject)
    {
        // A further collect while an avatar is held restarts the coroutine but keeps the first
        // avatar.
        if (m_Avatar != null)
        {
            StopAllCoroutines();
        }
        else
        {
            m_Avatar = playerObject.GetComponentInParent<Avatar>();
        }

        StartCoroutine(CheckAttractBehaviour());
    }

    private void ImmediatelyLeavePlayer()
    {
        StopAllCoroutines();
        m_Avatar = null;

        UpdateAttracting(false);
    }

    /// <summary>
    /// Asks for a velocity proportional to the offset, capped at maxVel, and returns a force
    /// proportional to the velocity error, capped at maxForce. For example, an offset of 2 with
    /// toVel 1.5 asks for 3, which is capped to 2; a body at rest then gets 5 times 2, or 10.
    /// </summary>
    private Vector3 CalcImpulse(Vector3 targetPosition, float toVel = 1.5f, float maxVel = 5.0f, float maxForce = 20.0f, float gain = 5.0f)
    {
        Vector3 offset = targetPosition - transform.position;
        Vector3 tVel = Vector3.ClampMagnitude(toVel * offset, maxVel);
        Vector3 velocityError = tVel - m_Body.velocity;
        return Vector3.ClampMagnitude(gain * velocityError, maxForce);
    }

    private float m_lastAvatarY;

    private float GetRtpcValueToSend()
    {
        float value = 0;

        // Height is measured against the last known eye height, which stays in use after the
        // avatar is gone.
        if (m_AudioRtpcType == AudioRtpcType.Height)
        {
            if (m_Avatar != null)
                m_lastAvatarY = m_Avatar.EyePosition.y;

            value = transform.position.y - m_lastAvatarY;
        }
        else if (m_AudioRtpcType == AudioRtpcType.Distance)
        {
            if (m_Avatar != null)
            {
                // Inverted and clamped so that closer gives more. For example, with a reach of 10,
                // a distance of 3 gives 7. Any mode without a branch here, or a distance mode with
                // no avatar, yields 0.
                value = (transform.position - m_Avatar.EyePosition).magnitude;
                value = m_MaxDistanceAudio - value;
                value = Mathf.Max(0, value);
                value = Mathf.Min(m_MaxDistanceAudio, value);
            }
        }
        else if (m_AudioRtpcType == AudioRtpcType.DistanceAndSin && m_Avatar != null)
        {
            float distance = (transform.position - m_Avatar.EyePosition).magnitude;
            float closeness = distance / m_MaxDistanceAudio;

            closeness = 1 - closeness;
            // The phase advances faster the closer the body is. The triangle wave maps the phase
            // to -1..1, so a phase of 0.25 gives the middle of the range and 0.5 gives the top.
            m_timeAttracting += Time.deltaTime * closeness;
            float ramp = m_timeAttracting - Mathf.Floor(m_timeAttracting);
            float triangle = Mathf.Min(2.0f * ramp, 2.0f * (1 - ramp)) * 2 - 1;

            value = m_MaxDistanceAudio / 2.0f + (triangle * (m_MaxDistanceAudio / 2.0f));
        }

        return value;
    }    

    private void UpdateAttracting(bool attract)
    {
        // Side effects run only on a change of state.
        if (attract != m_IsAttracting)
        {
            m_IsAttracting = attract;

            if (m_Particles != null)
            {
                ParticleSystem.EmissionModule emission = m_Particles.emission;
                emission.enabled = attract;
            }

            // Gravity is off while attracting so the float force alone holds the body.
            m_Body.useGravity = !attract;

            if (attract)
            {
                m_OnAttractStart.Signal();
                m_timeAttracting = 0.0f;
                m_timeStopAttracting = 0.0f;
            }
            else
            {
                m_timeStopAttracting = Time.time;
            }
        }

        // The tail advances only when this method is called again, which the coroutine does each
        // fixed step. When the tail runs out, the stop event fires and the fade value is sent.
        if (m_timeStopAttracting != 0.0f)
        {
            m_riseRtpc.Update(GetRtpcValueToSend());

            if (Time.time - m_timeStopAttracting >= m_AudioTail)
            {
                m_timeStopAttracting = 0.0f;
                m_OnAttractStop.Signal();
                m_riseRtpc.StopAndFakeFade();
            }
        }

    }

    private Vector3 GetAttractionPosition()
    {
        Vector3 offset = VectorUtils.zero3;
        PlayerSession player = m_Avatar.Player;
        if (player != null)
        {
            GameView view = player.GetView();
            if( view )
            {
                // The offset turns with the view's reference camera, so the target stays in front
                // of the player's view.
                offset = view.CamManager.ReferenceCamera.gameObject.transform.rotation * m_AttractOffset;
            }
        }

        Vector3 tPos = m_Avatar.EyePosition + offset;
        // The target keeps the body's own height, so this pull is horizontal only.
        tPos.y = transform.position.y;
        return tPos;
    }

    private IEnumerator CheckAttractBehaviour()
    {
        float startTime = Time.time;

        yield return YieldUtils.FixedUpdate;

        // The loop ends once the avatar or the body is destroyed or cleared.
        while (m_Avatar && m_Body)
        {
            Vector3 offset2d = m_Avatar.EyePosition - transform.position;
            offset2d.y = 0;
            float distanceSq = offset2d.sqrMagnitude;

            // Starting needs the avatar within m_MaxDistance horizontally, compared as squares to
            // avoid a square root. Once attracting, distance no longer matters.
            UpdateAttracting(m_Avatar.State.Check(AvatarStateFlag.Attracting)
                && (m_IsAttracting || distanceSq <= (m_MaxDistance * m_MaxDistance)));

            if (m_IsAttracting)
            {
                float time = Time.time - startTime;
                float height = transform.position.y - m_Avatar.EyePosition.y;

                // The flag is not cleared in this code, so the max-height switch happens at most
                // once. The 0.1 margin allows for the float settling just below the target.
                if (!m_MaxHeightTriggered && height >= (m_MaxHeight - 0.1f))
                {
                    m_MaxHeightTriggered = true;
                    m_OnMaxHeight.Signal();
                    if (m_EnableOnMaxHeight != null)
                    {
                        m_EnableOnMaxHeight.SetActive(true);
                    }
                    if (m_DisableOnMaxHeight != null)
                    {
                        m_DisableOnMaxHeight.SetActive(false);
                    }
                }

                Vector3 dir = VectorUtils.up3;
                // The target is directly above or below, so the height converges on m_MaxHeight.
                // For example, at height 6 with a maximum of 10, the target is 4 above.
                Vector3 tPos = transform.position + dir * (m_MaxHeight - height);
                Vector3 forceStep = CalcImpulse(tPos, 1.5f, m_FloatMaxVel, 20, 5);
                m_Body.AddForce(forceStep);

                m_riseRtpc.Update(GetRtpcValueToSend());

                // The horizontal pull starts only once the body is higher above the eyes than
                // m_AttractToMinHeight; a value of 0 or less removes that check.
                if (m_AttractToMinHeight <= 0 || height > m_AttractToMinHeight)
                {
                    float useMaxVel = m_AttractMaxVel;

                    if (m_AttractToMinHeight > 0)
                    {
                        float m = Mathf.Clamp01(height / m_AttractToMinHeight);
                        useMaxVel = Mathf.Lerp(0.0f, m_AttractMaxVel, m);
                    }

                    Vector3 attractPos = GetAttractionPosition();
                    m_Body.AddForce(CalcImpulse(attractPos, m_AttractToVel, useMaxVel, m_AttractToMaxForce, m_AttractToGain));
                }

                float spinStrength = m_SpinCurve.Evaluate(time);
                float spinStrengthStep = spinStrength * Time.fixedDeltaTime;
                m_Body.AddRelativeTorque(m_SpinStrength * spinStrengthStep, m_SpinMode);

                // Halves the world x and z angular velocity each step and leaves y, so spin about
                // the vertical axis remains while tumbling dies out. For example, an x rate of 2
                // becomes 1.
                float damper = 0.5f;
                Vector3 spinDampStep = new Vector3(m_Body.angularVelocity.x * damper, m_Body.angularVelocity.y, m_Body.angularVelocity.z * damper);
                m_Body.angularVelocity = spinDampStep;

                Vector3 vPos = m_Avatar.EyePosition;
                vPos.y += m_MaxHeight - height + 10.0f;
                Vector3 snailUpDir = VectorUtils.up3;

                // if the 'y axis' is pointing down, flip it
                if (Vector3.Dot(snailUpDir, transform.up) < 0)
                {
                    snailUpDir = -snailUpDir;
                }

                // Keeps the body's heading while turning it upright, limited to m_ReorientateSpeed
                // degrees per second.
                Vector3 lookDir = Vector3.Cross(transform.right, snailUpDir);
                Quaternion uprightRotation = VectorUtils.SafeLookRotation(lookDir, snailUpDir);
                m_Body.MoveRotation(Quaternion.RotateTowards(m_Body.rotation, uprightRotation, Time.fixedDeltaTime * m_ReorientateSpeed));
            }

            yield return YieldUtils.FixedUpdate;
        }
    }

    private void OnDrawGizmos()
    {
        // Draws the attraction target only while attracting, because GetAttractionPosition needs
        // an avatar.
        if (m_IsAttracting)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(GetAttractionPosition(), 0.5f);
        }
    }
}
