/*
 * Steers the m_Seeker rigidbody toward the first m_TargetTag object that enters this trigger.
 * Entering starts Seek, which on each physics step adds a force from CalcImpulse and turns the
 * body toward the target. Leaving the trigger or disabling the component clears the target, which
 * ends the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ObjectSeeker : MonoBehaviour
{
    public Rigidbody m_Seeker;
    public string m_TargetTag;
    private Transform m_TargetObject;
    public float m_ReorientateSpeed = 1.0f;

    public float m_AttractionToVel = 5.0f,
        m_AttractionMaxVel = 10.0f,
        m_AttractionMaxForce = 20.0f,
        m_AttractionGain = 5.0f;

    void OnDisable()
    {
        m_TargetObject = null;
    }

    void OnTriggerEnter(Collider col)
    {
        // Only one target at a time: other matching colliders are ignored until this one leaves or
        // the component is disabled.
        if (m_TargetObject == null && col.CompareTag(m_TargetTag))
        {
            m_TargetObject = col.transform;
            StartCoroutine(Seek());
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (m_TargetObject == col.transform && col.CompareTag(m_TargetTag))
            m_TargetObject = null;
    }

    Vector3 CalcImpulse(Rigidbody body, Vector3 targetPosition,
        float toVel = 1.5f, float maxVel = 5.0f, float maxForce = 20.0f, float gain = 5.0f)
    {
        Vector3 delta = targetPosition - body.position;
        // Works as a proportional controller on the m_Attraction fields. With the defaults, a
        // target 1 unit away and a body at rest give a desired velocity of 5, a velocity change of
        // 5, and a force of 25 clamped to 20.
        Vector3 desiredVelocity = Vector3.ClampMagnitude(m_AttractionToVel * delta, m_AttractionMaxVel);
        Vector3 velocityDelta = desiredVelocity - body.velocity;


        return Vector3.ClampMagnitude(m_AttractionGain * velocityDelta, m_AttractionMaxForce);
    }


    IEnumerator Seek()
    {

        yield return YieldUtils.FixedUpdate;

        // Also ends when the target is destroyed, since a destroyed Unity object tests as false.
        while (m_TargetObject)
        {
            Vector3 targetPosition = m_TargetObject.transform.position;
			// The aim point never rises above this component's own height.
			targetPosition.y = Mathf.Min(transform.position.y, targetPosition.y);
            Vector3 direction = targetPosition - m_Seeker.position;
            Quaternion target = Quaternion.LookRotation(direction);
			Vector3 impulse = CalcImpulse(m_Seeker, targetPosition, 
			m_AttractionToVel, m_AttractionMaxVel, m_AttractionMaxForce, m_AttractionGain);
			m_Seeker.AddForce(impulse);
            // RotateTowards limits the turn to m_ReorientateSpeed degrees per second of physics
            // time.
            m_Seeker.MoveRotation(Quaternion.RotateTowards(m_Seeker.rotation, target,
                Time.fixedDeltaTime * m_ReorientateSpeed));
            // We delay the following instructions to the next physics frame
            yield return YieldUtils.FixedUpdate;
        }
    }
}
