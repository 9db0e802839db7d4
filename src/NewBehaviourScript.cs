using UnityEngine;

/// <summary>
/// Carries no state or behaviour of its own.
/// </summary>
public class NewBehaviourScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}	
}
