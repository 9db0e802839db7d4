/*
 * Gives the Spinner on this object a random spin velocity between m_MinSpeed and m_MaxSpeed at
 * start. It does so once more after a random delay of m_MinLength to m_MaxLength seconds.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpinnerBehavior : MonoBehaviour {
	public float m_MinLength = 2;
	public float m_MaxLength = 10;
	public float m_MinSpeed = -5;
	public float m_MaxSpeed = 5;
	private float m_randomLength;
	private float m_randomSpeed;
	private bool m_Awake = true;

	// Use this for initialization
	void Start () 
	{
		Randomise();
		StartCoroutine(WaitAndbehave(m_randomLength));
	}
	
	/// <summary>
	/// Runs only once and does not restart itself. Only the values from its last Randomise call
	/// remain, and m_Awake simply flips.
	/// </summary>
	IEnumerator WaitAndbehave(float waitTime)
	{
		yield return YieldUtils.Seconds(waitTime);
		Randomise();
		if(m_Awake)
		{
			Randomise();
			m_Awake = false;		
		}
		else if(!m_Awake)
		{
			Randomise();
			m_Awake = true;	
		}
	}
	
	void Randomise()
	{
		m_randomLength = UnityEngine.Random.Range(m_MinLength, m_MaxLength);
		m_randomSpeed = UnityEngine.Random.Range(m_MinSpeed, m_MaxSpeed);	
		transform.GetComponent<Spinner>().m_SpinVelocity = m_randomSpeed;		
	}
}
