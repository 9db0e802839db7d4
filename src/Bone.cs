/*
 * Counts the player's overlap with this trigger on the Player-tagged object's SkeletonControl:
 * entering adds one to boneCount and leaving removes one, and each change is followed by
 * UpdateSkelton.
 */
using UnityEngine;

public class Bone : MonoBehaviour
{
    private SkeletonControl m_SkeletonControl;

    void Start()
    {
        m_SkeletonControl = GameObject.FindWithTag("Player").GetComponent<SkeletonControl>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // With several bones sharing one SkeletonControl, balanced enter and exit events leave
            // boneCount equal to the number of bones the player is touching.
            m_SkeletonControl.boneCount++;
            m_SkeletonControl.UpdateSkelton();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            m_SkeletonControl.boneCount--;
            m_SkeletonControl.UpdateSkelton();
        }
    }
}
