using UnityEngine;

public class laserScript : MonoBehaviour 
{
	public Transform startPoint;
	public Transform endPoint;
	
	LineRenderer laserLine;
	// Use this for initialization
	void Start () {
		
		laserLine = GetComponentInChildren<LineRenderer>();
		// A fixed width of 0.2 at both ends.
		laserLine.startWidth = 0.2f;
		laserLine.endWidth = 0.2f;
	}
	
	// Update is called once per frame
	void Update () {

		// Re-read every frame so the line follows both points as they move.
		laserLine.SetPosition(0, startPoint.position);
		laserLine.SetPosition(1, endPoint.position);

	}
}
