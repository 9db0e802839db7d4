/*
 * When a collider tagged m_RequiredTag enters, calls Explode on the parent's ExplodeOnTimer, then
 * sets a flag and disables its own SphereCollider so the bomb detonates only once.
 */
using UnityEngine;

public class BombDetonator : MonoBehaviour
{

    private bool    m_activated;
    public  string  m_RequiredTag               = "Gobbler";

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(m_RequiredTag) && !m_activated)
        {
            transform.parent.GetComponent<ExplodeOnTimer>().Explode();
            m_activated = true;
            gameObject.GetComponent<SphereCollider>().enabled =  false;
        }
    }
}
