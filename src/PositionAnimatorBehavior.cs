/*
 * Alternately disables and re-enables the PositionAnimator on another object, waiting a random
 * whole number of seconds between switches. A coroutine waits, toggles the animator, picks a new
 * wait and then restarts itself.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class PositionAnimatorBehavior : MonoBehaviour
{
    public GameObject m_AnimatedObject;

    public int m_MinWait = 1;
    public int m_MaxWait = 1;

    private PositionAnimator m_PosAnim;
    private int m_randomLength;
    private bool m_Awake = true;

    // Use this for initialization
    void Start()
    {
        m_PosAnim = m_AnimatedObject.GetComponent<PositionAnimator>();
        StartCoroutine(WaitAndbehave(m_randomLength));
    }

    void Randomise()
    {
        // Integer Random.Range excludes the maximum but returns the minimum when both are equal.
        // The very first wait runs before this is called, so it uses zero.
        m_randomLength = Random.Range(m_MinWait, m_MaxWait);
    }

    IEnumerator WaitAndbehave(float waitTime)
    {
        yield return YieldUtils.Seconds(m_randomLength);

        if (m_Awake == true)
        {
            Randomise();
            m_PosAnim.enabled = false;
            m_Awake = false;
        }
        else if (m_Awake == false)
        {
            m_PosAnim.enabled = true;
            Randomise();
            m_Awake = true;
        }
        StartCoroutine(WaitAndbehave(m_randomLength));
    }
}
