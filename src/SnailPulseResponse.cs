/*
 * Pushes m_Body in response to music pulses. The pre-trigger and the trigger each start a
 * KeepResponding coroutine with their own curve. Every fixed step, the coroutine applies m_Torque
 * scaled by the curve value at the elapsed time and by fixedDeltaTime. It applies this as a
 * relative torque, or as a force at m_ForceSource when one is set. Overlapping pulses run side by
 * side and their pushes add up.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class SnailPulseResponse : MusicPulseResponse
{
    public Rigidbody m_Body;
    public Transform m_ForceSource;
    public ForceMode m_ForceMode = ForceMode.Impulse;

    public Vector3 m_Torque = VectorUtils.up3;
    public AnimationCurve m_PreTorqueCurve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));
    public AnimationCurve m_TorqueCurve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));

    public override void OnPreTrigger(MusicPulseSource source, int note)
    {
        if (m_Body != null)
        {
            StartCoroutine(KeepResponding(m_PreTorqueCurve));
        }
    }

    public override void OnTrigger(MusicPulseSource source, int note)
    {
        if (m_Body != null)
        {
            StartCoroutine(KeepResponding(m_TorqueCurve));
        }
        
    }

    IEnumerator KeepResponding( AnimationCurve curve )
    {
        // Elapsed time is measured from the call that started the pulse.
        float startTime = Time.time;

        while(m_Body!=null)
        {
            yield return YieldUtils.FixedUpdate;

            float evaluation = curve.Evaluate( Time.time - startTime );
            // The loop ends only when the curve yields zero or less, or the body is gone, so a
            // curve must fall to zero for the push to stop.
            if (evaluation <= 0.0f)
            {
                yield break;
            }

            evaluation = curve.Evaluate( Time.time - startTime );
            // For example, a curve value of 0.5 at a 0.02 s fixed step gives a strength of 0.01.
            float strength = evaluation * Time.fixedDeltaTime;

            // With a force source the push goes along its negative forward at its position, using
            // only the torque magnitude.
            if ( m_ForceSource ) 
            {
                m_Body.AddForceAtPosition( -m_ForceSource.forward * m_Torque.magnitude * strength, m_ForceSource.position, m_ForceMode );
            }
            else
            {
                m_Body.AddRelativeTorque( m_Torque * strength, m_ForceMode);
            }
        }
    }

}
