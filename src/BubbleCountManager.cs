/*
 * Every frame, copies the bubble count from the Scaler on AttractorMan into the TutorialText on
 * BubbleCountUI. A positive count shows "BUBBLES: n", and zero or below shows a no-bubbles
 * message; both components are fetched in Start.
 */
using UnityEngine;
using Discord;
using UnityEngine.UI;

public class BubbleCountManager : MonoBehaviour {

	public GameObject BubbleCountUI;
	private TutorialText m_TutorialText;
	public GameObject AttractorMan;
	private Scaler m_Scaler;

	
	public string BubbleCount = string.Empty;
	// Use this for initialization
	void Start () {
		m_TutorialText = BubbleCountUI.GetComponent<TutorialText>();
		m_Scaler = AttractorMan.GetComponent<Scaler>();
	}
	
	// Update is called once per frame
	void Update () {
		if (m_Scaler.m_BubbleCount > 0)
		{
			BubbleCount = "BUBBLES: " + m_Scaler.m_BubbleCount.ToString();
			m_TutorialText.TextToControl = BubbleCount;
			
			m_TutorialText.UpdateText();
		}
		else if(m_Scaler.m_BubbleCount <= 0)
		{
			BubbleCount = "YOU'VE GOT NO BUBBLES!";
			m_TutorialText.TextToControl = BubbleCount;
			m_TutorialText.UpdateText();
		}
	}
}
