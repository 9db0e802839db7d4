/*
 * Holds OverallScore and sets InFinishArea once a Player-tagged collider enters.
 */
using UnityEngine;


public class GManager : MonoBehaviour {

	public int OverallScore;
	public bool InFinishArea = false;


	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			InFinishArea = true;
		}
		
	}
}
