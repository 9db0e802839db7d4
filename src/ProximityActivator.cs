/*
 * Hides ObjectToActivate at start and shows it the first time a collider tagged Player enters this
 * trigger; this class never hides it again.
 */
using UnityEngine;

public class ProximityActivator : MonoBehaviour
{
    public GameObject ObjectToActivate;

    private bool m_On;

    // Use this for initialization
    void Start()
    {
        ObjectToActivate.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            if(!m_On)
            {
                ObjectToActivate.SetActive(true);
                m_On = true;
            }
        }
    }
}
