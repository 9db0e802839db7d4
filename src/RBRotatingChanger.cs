/*
 * Removes every constraint from m_RBObject's rigidbody when a RigidBody-tagged collider enters
 * this trigger, freeing all its motion and rotation.
 */
using UnityEngine;

public class RBRotatingChanger : MonoBehaviour {

	public GameObject m_RBObject;

	Rigidbody rb;

	// Use this for initialization
	void Start () {
        rb = m_RBObject.GetComponent<Rigidbody>();
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("RigidBody"))
		{
            rb.constraints = RigidbodyConstraints.None; 
		}
	}
}
