/*
 * When a Player-tagged collider enters, the BubbleMan-tagged object's ShapeMorpher becomes
 * unattractive with its ugly eye for six seconds, then turns attractive again with m_eyeHolder set
 * to 14 and its sexy eye.
 */
using UnityEngine;

public class TripWireStun : MonoBehaviour
{
    public GameObject m_BubbleMan;
    public ShapeMorpher m_ShapeMorpher;

    void Start()
    {
        m_BubbleMan = GameObject.FindWithTag("BubbleMan");
        m_ShapeMorpher = m_BubbleMan.GetComponent<ShapeMorpher>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Each entry starts its own timer, so with overlapping entries the restore happens
            // when the earliest timer ends.
            StartCoroutine(StunAndWait(6.0f));
        }
    }

    private System.Collections.IEnumerator StunAndWait(float waitTime)
    {
        m_ShapeMorpher.becomeUnattractive();
        m_ShapeMorpher.setUglyEye();

        yield return Discord.YieldUtils.Seconds(waitTime);

        m_ShapeMorpher.becomeAttractive();
        m_ShapeMorpher.m_eyeHolder = 14.0f;
        m_ShapeMorpher.setSexyEye();
    }
}
