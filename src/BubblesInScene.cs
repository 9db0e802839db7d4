using UnityEngine;
using UnityEngine.UI;

public class BubblesInScene : MonoBehaviour {

	public int BubblesInSceneNow;
	public int BubblesDestroyed;
	int currentBubbles;
	
	private Text text;
	// Use this for initialization
	void Start () {
		text = GetComponent<Text> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Recomputed every frame from both counters; for example, 10 created minus 3 destroyed
		// shows 7.
		currentBubbles = BubblesInSceneNow - BubblesDestroyed;
		text.text = "Bubbles In Scene: "+ currentBubbles;
	}
}
