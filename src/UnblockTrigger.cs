using UnityEngine;

/// <summary>
/// Hides m_Blast while a boulder is in the trigger, and shows it when the boulder leaves.
/// </summary>
public class UnblockTrigger : MonoBehaviour 
{
	public GameObject m_Blast;

	// Use this for initialization
	void Start () 
	{	
		// Starts hidden whether or not a boulder is present.
		m_Blast.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag ("Boulder"))
		{
			m_Blast.SetActive(false);
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(other.CompareTag ("Boulder"))
		{
			m_Blast.SetActive(true);
		}
	}
}
