/*
 * Pushes a rigidbody with wind and water on each physics step. It asks the bubble manager for a
 * wind vector and a water level at this object's position and collider radius. Underwater, it
 * lifts against gravity in proportion to depth and drags velocity toward the current. Above water,
 * it drags velocity toward the wind once the wind is strong enough. Start caches components only
 * after boot, so without a body nothing runs.
 */
using UnityEngine;

public class BlownByTheWind : MonoBehaviour
{
    #region Ivars
    // Ivars
    SphereCollider m_Sphere;
    Rigidbody m_Body;
    Avatar m_Avatar;

    public float m_WindStrength = 1.0f;
    public float m_CurrentStrength = 1.0f;
    public float m_Buoyancy = 1.0f;
    public float m_Drag = 10.0f;
    #endregion 

    private void Start()
    {
        if (Discord.BootLoader.Booted)
        {
            m_Body = GetComponentInParent<Rigidbody>();
            m_Avatar = GetComponentInParent<Avatar>();
            m_Sphere = GetComponent<SphereCollider>();
        }
    }

    private void FixedUpdate()
    {
        if (m_Body == null || Discord.PauseManager.IsGamePaused || 
            (m_Buoyancy == 0.0f && m_Drag == 0.0f) || !BubbleManager.Exists)
        {
            return;
        }

        bool isAvatar = m_Avatar != null;
        float waterLevel;

        float radius = 1.0f;
        if (m_Sphere != null)
        {
            radius = m_Sphere.radius;
            // Only the x scale is used, so this assumes uniform scale; radius 0.5 at scale 3 gives
            // 1.5.
            radius *= transform.lossyScale.x;
        }

        Vector3 wind = BubbleManager.Instance.CalculateWind(transform.position, radius, out waterLevel, isAvatar);
        Vector3 force = Discord.VectorUtils.zero3;
        bool isFloating = false;

        if (waterLevel > 0)
        {
            isFloating = true;
            // With gravity (0,-9.81,0), water level 0.5 and buoyancy 1, this gives an upward 9.81.
            force = Physics.gravity * (-2.0f * waterLevel * m_Buoyancy);

            Vector3 dampForce = wind * m_CurrentStrength - m_Body.velocity;
            dampForce *= m_Drag;
            force += dampForce;
        }
        else if (wind.sqrMagnitude > 0.1f)
        {
            // Reached only when the squared wind exceeds 0.1, that is speed above about 0.32; the
            // raw wind is added on top of the drag term.
            force = wind;

            Vector3 dampForce = wind * m_WindStrength - m_Body.velocity;
            dampForce *= m_Drag;
            force += dampForce;
        }

        // Multiplying by the step length and using a velocity change makes the force act as a
        // mass-independent acceleration.
        m_Body.AddForce(force * Time.fixedDeltaTime, ForceMode.VelocityChange);

        if (m_Avatar != null)
        {
            m_Avatar.State.Set(AvatarStateFlag.Floating, isFloating);
            if (isFloating)
            {
                m_Avatar.WaterCurrent = wind * m_CurrentStrength;
            }
            else
            {
                m_Avatar.WaterCurrent = Discord.VectorUtils.zero3;
            }
        }
    }
}
