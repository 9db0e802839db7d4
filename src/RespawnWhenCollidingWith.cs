/*
 * Records the position on each enable and teleports back there whenever a trigger collider enters
 * whose layer's bit is set in m_CollisionLayer.
 */
using UnityEngine;

public class RespawnWhenCollidingWith : MonoBehaviour
{
    private Vector3 m_RespawnPosition;

    public LayerMask m_CollisionLayer;

    void OnEnable()
    {
        m_RespawnPosition = transform.position;
    }

    void OnTriggerEnter(Collider collider)
    {
        if ( 0 != ( (1 << collider.gameObject.layer) & m_CollisionLayer.value) )
        {
            transform.position = m_RespawnPosition;
        }
    }
}
