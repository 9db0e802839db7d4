using UnityEngine;

/// <summary>
/// Shared hit counters that checkers increment; this class never resets or reads them itself.
/// </summary>
public class WallManager : MonoBehaviour {

	public int m_Hits = 0;
	public int m_bridgeHits = 0;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
