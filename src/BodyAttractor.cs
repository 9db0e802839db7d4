using UnityEngine;
using System.Collections;
using Discord;

/// <summary>
/// Pulls one Rigidbody toward this object with a velocity change proportional to the distance, each
/// physics step.
/// </summary>
public class BodyAttractor : MonoBehaviour
{
    Rigidbody   m_Body;
    public float m_Strength = 1.0f;

	void OnEnable()
    {
        m_Body = null;
    }

    void OnDisable()
    {
        AttractBody(null);
    }

    public void AttractBody(Rigidbody body)
    {
        // Passing null stops the pull. Setting a new body while one is being pulled replaces the
        // running coroutine with a new one.
        m_Body = body;

        if (m_Body == null)
        {
            StopAllCoroutines();
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(KeepBodyAttracted());
        }
    }

    IEnumerator KeepBodyAttracted()
    {
        // Waits one physics step before the first push.
        yield return YieldUtils.FixedUpdate;

        while (m_Body != null)
        {
            Vector3 delta = transform.position - m_Body.position;
            // For example, a strength of 1, a step of 0.02 and a distance of 3 add 0.06 velocity
            // per step.
            Vector3 force = Time.fixedDeltaTime * m_Strength * delta;

            m_Body.AddForce(force, ForceMode.VelocityChange);

            yield return YieldUtils.FixedUpdate;
        }
    }
}
