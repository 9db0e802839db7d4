/*
 * Turns the object into a slider that can move only along m_FullOffset, and reports how far it has
 * moved as a trigger value. Start adds a ConfigurableJoint that allows only linear motion on that
 * axis and records the starting world position. GetAnimationValue maps the distance travelled onto
 * the range between the zero and full outputs.
 */
using UnityEngine;
using Discord;

public class LinearPhysicalSwitch : AnimationTriggerBase
{
    public Vector3 m_FullOffset;
    public float m_FullOffsetOutput = 1.0f;
    public float m_ZeroOffsetOutput = 0.0f;

    private Vector3 m_InitialPosition;

    void Start()
    {
        ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.autoConfigureConnectedAnchor = false;

        joint.xMotion = ConfigurableJointMotion.Limited;
        joint.yMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;
        joint.angularXMotion = ConfigurableJointMotion.Locked;
        joint.angularYMotion = ConfigurableJointMotion.Locked;
        joint.angularZMotion = ConfigurableJointMotion.Locked;

        joint.axis = m_FullOffset.normalized;
        joint.secondaryAxis = Vector3.Cross(m_FullOffset + VectorUtils.right3, m_FullOffset + VectorUtils.forward3).normalized;
        joint.anchor = VectorUtils.zero3;
        // The limit is centred halfway along the offset, and it is half the offset's length, so
        // the body can travel from its start to the full offset.
        joint.connectedAnchor = transform.position + transform.rotation * (m_FullOffset * 0.5f);

        SoftJointLimit limitSettings = new SoftJointLimit();
        limitSettings.limit = m_FullOffset.magnitude * 0.5f;
        limitSettings.bounciness = 0.5f;

        joint.linearLimit = limitSettings;

        m_InitialPosition = transform.position;
    }

    public override float GetAnimationValue()
    {
        // Distance only, not direction. For example, an offset of length 2 moved by 1 gives 0.5,
        // which outputs of 0 and 1 map to 0.5.
        float actualValue = (transform.position - m_InitialPosition).magnitude / m_FullOffset.magnitude;

        return m_ZeroOffsetOutput + (m_FullOffsetOutput - m_ZeroOffsetOutput) * actualValue;
    }
}
