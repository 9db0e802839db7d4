using UnityEngine;
using Discord;

/// <summary>
/// Adds a hinge joint around m_RotationAxis. The output accumulates signed turns, scaled by
/// m_OuputScale.
/// </summary>
public class RotationalPhysicalSwitch : AnimationTriggerBase
{
    public Vector3 m_RotationAxis = VectorUtils.up3;
    public float m_ClockwiseLimit = -1.0f;
    public float m_AntiClockwiseLimit = -1.0f;
    public float m_OuputScale = 1.0f;

    private float m_CurrentValue;
    private Quaternion m_LastOrientation = Quaternion.identity;

    void Start()
    {
        // The joint is only added after boot.
        if (BootLoader.Booted)
        {
            ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
            joint.autoConfigureConnectedAnchor = false;

            joint.xMotion = ConfigurableJointMotion.Locked;
            joint.yMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Limited;
            joint.angularYMotion = ConfigurableJointMotion.Locked;
            joint.angularZMotion = ConfigurableJointMotion.Locked;

            joint.axis = m_RotationAxis.normalized;
            joint.secondaryAxis = Vector3.Cross(m_RotationAxis + VectorUtils.right3, m_RotationAxis + VectorUtils.forward3).normalized;
            joint.anchor = VectorUtils.zero3;
            joint.connectedAnchor = transform.position;

            SoftJointLimit limitSettings = new SoftJointLimit();
            limitSettings.bounciness = 0.1f;

            // A negative limit leaves that side with the default limit; the low side is the
            // negative angle.
            if (m_ClockwiseLimit >= 0)
            {
                limitSettings.limit = m_ClockwiseLimit;
                joint.highAngularXLimit = limitSettings;
            }

            if (m_AntiClockwiseLimit >= 0)
            {
                limitSettings.limit = -m_AntiClockwiseLimit;
                joint.lowAngularXLimit = limitSettings;
            }

            m_LastOrientation = transform.rotation;
        }
    }

    public override float GetAnimationValue()
    {
        // Each call consumes the rotation change since the previous call. The value therefore
        // depends on how often it is sampled, and it must be polled from one place only.
        Quaternion quat = transform.rotation;

        Quaternion quatDiff = quat * Quaternion.Inverse(m_LastOrientation);

        m_LastOrientation = quat;

        float angle;
        Vector3 axis;

        quatDiff.ToAngleAxis(out angle, out axis);
        // ToAngleAxis returns 0 to 360 degrees; a small turn whose quaternion came back negated
        // reads as almost 360, so it is wrapped to -180..180 about the same axis.
        if (angle > 180.0f)
        {
            angle -= 360.0f;
        }

        // Counts rotation about m_RotationAxis as negative and rotation the other way as positive;
        // the delta's axis is in world space, so the local axis is turned into world space too.
        if (Vector3.Dot(axis, quat * m_RotationAxis) > 0)
        {
            angle *= -1;
        }
        
        // Converts degrees to turns. For example, 90° at scale 1 gives 0.25.
        angle *= m_OuputScale/360;

        m_CurrentValue += angle;

        return m_CurrentValue;
    }
}
