using UnityEngine;

/// <summary>
/// Holds a global bubble count and has no behaviour of its own.
/// </summary>
public class BubbleLimiter : MonoBehaviour {

    public int GlobalBubbles;

	// Use this for initialization
	void Start () 
    {
	
	}

	// Update is called once per frame
	void Update () 
    {
        
	}

}
