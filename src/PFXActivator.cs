/*
 * On each player contact, grows this object by 0.1 per axis and disables its mesh and Bubble; the
 * effect object is activated on the first contact only.
 */
using UnityEngine;
using Discord;

public class PFXActivator : MonoBehaviour {

	public GameObject m_Explode;
	bool m_On;
	void Start()
	{
		if(BootLoader.Booted)
		m_Explode.SetActive(false);
	}

	void OnTriggerEnter(Collider other) {
		if(other.CompareTag("Player"))
		{
			if(!m_On)
			{
				m_Explode.SetActive(true);
				m_On = true;
			}
			gameObject.transform.localScale += new Vector3(.1f,.1f,.1f);
			gameObject.GetComponent<MeshRenderer>().enabled = false;
			gameObject.GetComponent<Bubble>().enabled = false;
		}
	}
}
