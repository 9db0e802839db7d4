/*
 * Runs a timed wind cycle on this object's WindVolume. Start captures the configured wind and
 * begins with it off. StartTheThing launches a coroutine that restores that wind, turns on
 * particle emission and spawns a prefab under this object, waits m_WindOnTime, zeroes the wind and
 * emission, then waits m_WindOffTime. If m_IsClose is set when the cycle ends, the coroutine
 * starts itself again.
 */
using UnityEngine;
using System.Collections;
using Discord;


public class TimedWind : ExtendedMonoBehaviour
{
	Vector3 m_OriginalWind;
	WindVolume m_WindVolume;

	public float m_WindOnTime = 10;
	public float m_WindOffTime = 10;

	public bool m_IsDoingStuff = false;
	public bool m_IsClose = false;
	private GameEvent m_BlowingWind = new GameEvent();

	public GameObject m_PFX    = null;
	ParticleSystem m_PSystem = null;
	ParticleSystem.EmissionModule m_PSStruct;
	public GameObject m_PrefabToInstantiate = null;
	public GameObject m_InstaniatePosition = null;



	void Start()
	{
		m_WindVolume = gameObject.GetComponent<WindVolume>();

		m_PSystem = m_PFX.GetComponent<ParticleSystem> ();

		// EmissionModule is a struct that writes through to its particle system, so setting
		// enabled on this cached copy still takes effect.
		m_PSStruct = m_PSystem.emission;
		// Captured before WindOff zeroes it, so this field holds the only copy of the configured
		// wind.
		m_OriginalWind = m_WindVolume.m_Wind;
		WindOff ();
	}

	void WindOn()
	{
		m_BlowingWind.Signal ();
		m_WindVolume.m_Wind = m_OriginalWind;
		m_PSStruct.enabled = true;
	}

	void WindOff()
	{
		m_WindVolume.m_Wind = VectorUtils.zero3;

		m_PSStruct.enabled = false;
	}

	void SpawnInstance()
	{
		GameObject instance = GameObject.Instantiate (m_PrefabToInstantiate, m_InstaniatePosition.transform.position, Quaternion.identity);
		instance.transform.parent = this.transform;
	}

	public void StartTheThing()
	{
		StartCoroutine (WaitAndUpdate (m_WindOnTime));
	}

	IEnumerator WaitAndUpdate(float waitTime)
	{
		// Stays true for the whole on-plus-off period, which is 20 seconds with the default 10 and
		// 10.
		m_IsDoingStuff = true;
		WindOn ();
		SpawnInstance();
		yield return YieldUtils.Seconds(m_WindOnTime);
		WindOff ();

		yield return YieldUtils.Seconds (m_WindOffTime);
		m_IsDoingStuff = false;

		if (m_IsClose) 
		{
			StartCoroutine (WaitAndUpdate (m_WindOnTime));
		}
	}
}
