/*
 * Arms or disarms itself by comparing the avatar's active scaler bubble count with m_AmountNeed.
 * This check runs every 5 seconds and on each trigger entry, and signals Armed or Dormant each
 * time. A player entering while armed raises Activated and enables the BubbleAttractor for 4
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class Stem : PlayerSpecificMonoBehaviour {

	public int m_AmountNeed;
	bool m_EnoughGlorbs;
	BubbleAttractor m_BubAtt;
	public GameObject m_Attractor;
	Scaler m_Scaler;
	public GameObject m_Avatar;
	GameEvent m_Dormant = new GameEvent();
	GameEvent m_Armed = new GameEvent();
	GameEvent m_Activated = new GameEvent();

	void Start()
	{
		m_BubAtt = m_Attractor.GetComponent<BubbleAttractor>();
		m_BubAtt.enabled = false;
		StartCoroutine(CheckCurrentTransform(5f));
	}

	void OnTriggerEnter (Collider other)
    {
		UpdateAvatarTransform();
		// Refreshed just before, so the decision uses the current bubble count.
		if (other.CompareTag("Player") && m_EnoughGlorbs)
		{
			Activated();
			StartCoroutine(TakeAndDrop(4.0f));
		}
		
	}

	void Dormant()
	{
		m_Dormant.Signal();
	}
	void Armed()
	{
		m_Armed.Signal();
	}
	void Activated()
	{
		m_Activated.Signal();
	}

	IEnumerator TakeAndDrop(float waitTime)
	{
		m_BubAtt.enabled = true;
		yield return YieldUtils.Seconds(waitTime);
		m_BubAtt.enabled = false;
	}

	IEnumerator CheckCurrentTransform(float waitTime)
	{
		yield return YieldUtils.Seconds(waitTime);
		UpdateAvatarTransform();
		// Restarts itself, giving a check every 5 seconds for as long as the component runs.
		StartCoroutine(CheckCurrentTransform(5f));
	}
	

	void UpdateAvatarTransform()
	{
		m_Avatar = GameObject.FindWithTag("Avatar");
		// Requires an Avatar-tagged object carrying an Avatar component with an active scaler.
		m_Scaler = m_Avatar.GetComponent<Avatar>().ActiveScaler;
		if(m_Scaler.m_BubbleCount >= m_AmountNeed)
		{
			Armed();
			m_EnoughGlorbs = true;
		}
		else if(m_Scaler.m_BubbleCount < m_AmountNeed)
		{
			Dormant();
			m_EnoughGlorbs = false;
		}
	}

}
