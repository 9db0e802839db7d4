using Discord;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Has no behaviour; the Start and Update bodies are empty.
/// </summary>
public class SmoothScaler : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
