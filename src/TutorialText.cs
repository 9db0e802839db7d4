using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TutorialText : MonoBehaviour {

	private Text text;
	public string TextToControl=string.Empty;
	// Use this for initialization
	void Awake () {
		text = GetComponent<Text> ();
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// The label changes only when this is called; setting TextToControl alone shows nothing new.
	/// </summary>
	public void UpdateText(){
		text.text = TextToControl;
	}
}
