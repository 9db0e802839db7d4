using UnityEngine;

public class GoldenBubble : MonoBehaviour {


	public GameObject container;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player"))
		{
			// Hides the whole container, not just this object.
			container.SetActive(false);
		}
	}

}
