/*
 * Moves the object back and forth along m_MoveVector around its starting local position, following
 * a sine wave. It sets the transform directly each frame rather than using physics. When a trigger
 * is present, the trigger's value sets the wave phase; otherwise accumulated time does.
 */
using UnityEngine;
using Discord;

public class NonPhysicsUpDownAnimator : ExtendedMonoBehaviour
{
    public bool m_Move = true;
    public Vector3 m_MoveVector = VectorUtils.up3;
    public float m_MoveRange = 2.0f;
    public float m_MoveSpeed = 0.5f;

    public AnimationTriggerBase m_Trigger;

    private Vector3 startLocalPosition;
    private float m_AnimTime;

    void Start()
    {
        if (BootLoader.Booted)
        {
            startLocalPosition = transform.localPosition;

            m_AnimTime = 0.0f;
        }
    }

    void OnEnable()
    {
        if (BootLoader.Booted && m_Trigger == null )
        {
            // A trigger assigned in the inspector is kept; otherwise one is looked up from the
            // branch root each time the object is enabled.
            m_Trigger = BranchRootMarker.GetComponentFromBranchRoot<AnimationTriggerBase>(transform, true);
        }
    }

    void Update()
    {
        if(m_Move)
        {
            m_AnimTime += Time.deltaTime;
            float angle = m_AnimTime;
            if (m_Trigger != null)
            {
                // Trigger value 1 is one full sine cycle before m_MoveSpeed is applied; without a
                // trigger the elapsed time drives the wave.
                angle = m_Trigger.GetAnimationValue() * 2.0f * Mathf.PI;
            }

            // The offset peaks at m_MoveRange. For example, range 2 and speed 0.5 at time pi give
            // sin(pi/2) = 1, which is 2 units along m_MoveVector.
            Vector3 moveOffset = m_MoveVector * ( m_MoveRange * Mathf.Sin(angle * m_MoveSpeed));

            transform.localPosition = startLocalPosition + moveOffset;
        }
    }
}
