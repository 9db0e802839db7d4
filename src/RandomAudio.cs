using UnityEngine;

public class RandomAudio : MonoBehaviour 
{
	public AudioClip[] bubblepop;
	//the sound we called 'pops'
	AudioSource pop;
	
	// Use this for initialization
	void Awake () 
	{
		// bubblepop must be non-empty, because an empty array makes the index out of range.
		// Random.Range with ints excludes the maximum.
		pop = GetComponent<AudioSource>();
		//chose a random pop from our array
		int selectPop = Random.Range(0, bubblepop.Length);
		//get that sound and asign it to the AudioSource pop, so we can access it later
		pop.clip = bubblepop[selectPop];
		//play the sound!
		pop.Play();
	}
}
