/*
 * Caches GManager.OverallScore every frame and shows it in this object's Text when a Player-tagged
 * collider enters this trigger; leaving clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour {

	private Text text;
	public GameObject m_ManagerObject;
	public GManager m_GameManager;
	private int liveScore;
	// Use this for initialization
	void Awake () {
		text = GetComponent<Text>();
	}

	void Start()
	{
		m_GameManager = m_ManagerObject.GetComponent<GManager>();
	}
	
	// Update is called once per frame
	void Update () {

		liveScore = m_GameManager.OverallScore;

	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player"))
		{
			// Set once on entry, so score changes while the player is inside are not shown.
			text.text = "JUICE COUNT: " + liveScore;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.CompareTag ("Player"))
		{
			text.text = string.Empty;
		}
	}
}
