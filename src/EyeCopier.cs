/*
 * Keeps this transform aligned with the avatar eye's visual. Start finds the eye's LOD group
 * transform and can copy its position and scale. LateUpdate turns the transform to face a smoothed
 * horizontal heading, then copies position and scale again. While dropping, the heading is the
 * nearest player's camera forward. Otherwise it follows horizontal velocity, once that is fast
 * enough for the eye's size.
 */
using UnityEngine;
using Discord;

public class EyeCopier : MonoBehaviour 
{
    protected Avatar m_Avatar;
    protected Transform m_Visuals;

    public bool m_CopyPosition = true;
    public bool m_CopyScale = true;
    public float m_DirectionSyrup = 3.0f;
    public float m_RotationSpeedTh = 0.1f;

    protected SmoothDirection m_SmoothDirection = new SmoothDirection(3.0f);

    void Start()
    {
        m_Avatar = GetComponentInParent<Avatar>();
        // Needs an avatar parent whose eye has an LOD group child.
        m_Visuals = m_Avatar.m_Eye.GetComponentInChildren<LODGroup>().transform;

        if (m_CopyPosition)
        {
            transform.position = m_Visuals.position;
        }
        if (m_CopyScale)
        {
            transform.localScale = m_Visuals.lossyScale;
        }
        m_SmoothDirection.SetTrackingRate(m_DirectionSyrup);
    }

    void OnValidate()
    {
        // Keeps the smoothing rate in step with inspector edits.
        m_SmoothDirection.SetTrackingRate(m_DirectionSyrup);
    }

    void LateUpdate()
    {
        if (m_Avatar)
        {
            float eyeScale = m_Avatar.EyeScale.y;

            if (m_Avatar.State.Check(AvatarStateFlag.Dropping))
            {
                PlayerSession nearestPlayerSession = PlayerSessionManager.GetNearestPlayer(transform.position);

                if (nearestPlayerSession)
                {
                    Camera referenceCamera = nearestPlayerSession.GetView().CamManager.ReferenceCamera;
                    if (referenceCamera != null)
                    {
                        Vector3 direction = referenceCamera.transform.forward;
                        // Flattening onto the ground plane keeps the eye upright.
                        direction.y = 0;
                        m_SmoothDirection.Value = VectorUtils.SafeNormalize(direction);
                    }
                }
            }
            else
            {
                Vector3 velocity = m_Avatar.Body.velocity;
                velocity.y = 0;

                // The threshold scales with eye size: scale 2 and threshold 0.1 need a speed above
                // 0.2, checked squared as 0.04. Slower motion keeps the previous heading.
                float minimumVelocity = eyeScale * m_RotationSpeedTh;
                if (velocity.sqrMagnitude > minimumVelocity * minimumVelocity)
                {
                    m_SmoothDirection.Value = velocity.normalized;
                }
            }
            // Smoothing runs every frame, even when no new target was set, so the heading keeps
            // easing toward the last target.
            m_SmoothDirection.Update(Time.deltaTime);

            transform.rotation = Quaternion.LookRotation(m_SmoothDirection.Value);

            if (m_CopyPosition)
            {
                transform.position = m_Visuals.position;
            }
            if (m_CopyScale)
            {
                transform.localScale = m_Visuals.lossyScale;
            }
        }
    }
}
