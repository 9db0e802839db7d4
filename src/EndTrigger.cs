/*
 * When a Player-tagged collider enters this trigger, shows a completion message with the Scaler's
 * bubble count out of a fixed 1250 and deactivates toDisable. Leaving clears the text and
 * reactivates it.
 */
using UnityEngine;
using Discord;

public class EndTrigger : MonoBehaviour {

	public GameObject textObject;
	private TutorialText m_TutorialText;
	public GameObject AttractorMan;
	private Scaler m_Scaler;
	public GameObject toDisable;

	// Use this for initialization
	void Start () 
	{
		m_TutorialText = textObject.GetComponent<TutorialText>();
		m_Scaler = AttractorMan.GetComponent<Scaler>();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player"))
		{
			// The count is read once on entry, so the message does not change while the player
			// stays inside.
			m_TutorialText.TextToControl = "COMPLETE! You juiced " + m_Scaler.m_BubbleCount.ToString() + " / 1250 BUBBLES!";
			m_TutorialText.UpdateText();
			toDisable.SetActive(false);

		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			m_TutorialText.TextToControl = string.Empty;
			m_TutorialText.UpdateText();
			toDisable.SetActive(true);
		}
	}
}
