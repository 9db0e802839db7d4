/*
 * When the player enters this trigger, hides the body and switches on a bubble spawner capped at
 * twice the current bubble count, then switches it off once the Scaler's count reaches that cap.
 */
using UnityEngine;

public class Splitter : MonoBehaviour 
{
	public GameObject m_AttractorMan;
	private Scaler m_Scaler;
	
	public GameObject m_SplitterSpawner;
	public GameObject m_Body;
	
	private BubbleSpawner m_BubbleSpawner;
	private bool m_AddingBubbles;
	// Use this for initialization
	void Start () 
	{
		m_Scaler = m_AttractorMan.GetComponent<Scaler>();
		m_BubbleSpawner = m_SplitterSpawner.GetComponent<BubbleSpawner>();
		m_SplitterSpawner.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_AddingBubbles && m_Scaler.m_BubbleCount >= m_BubbleSpawner.m_MaxSpawnCount)
		{
			m_SplitterSpawner.SetActive(false);
			m_AddingBubbles = false;
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag ("Player"))
		{
			m_AddingBubbles = true;
			m_Body.SetActive(false);
			// Example: with 40 bubbles the cap becomes 80, and Update turns the spawner off once
			// the count reaches 80.
			m_BubbleSpawner.m_MaxSpawnCount = m_Scaler.m_BubbleCount * 2;
			m_SplitterSpawner.SetActive(true);
			// Disabling the collider keeps the split from firing a second time.
			gameObject.GetComponent<SphereCollider>().enabled = false;
			gameObject.GetComponent<SphereCollider>().isTrigger = false;
		}
	}
}
