/*
 * Keeps a static registry of enabled reverb zones and moves an audio source into the environment
 * whose collider bounds contain its tracked object. Zones join the shared list on enable and leave
 * it on disable. InsideReverbZone walks the list, exits environments the source is no longer
 * inside, then enters the chosen zone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReverbZoneRegister : MonoBehaviour
{
	public bool m_isDefault = false;

	static List<ReverbZoneRegister> m_ReverbZones = new List<ReverbZoneRegister>();
	public static List<ReverbZoneRegister> ReverbZones {get{return m_ReverbZones;}}

	public void OnEnable()
	{
		if(!ReverbZones.Contains(this))
			ReverbZones.Add(this);
	}
	public void OnDisable()
	{
		if(ReverbZones.Contains(this))
			ReverbZones.Remove(this);
	}

	void Start () 
	{
	
	}

	void Update () 
	{
	
	}

	public static void InsideReverbZone(AKTempSource source)
	{
		Collider chosenReverbZone = null;

		foreach(ReverbZoneRegister zone in m_ReverbZones)
		{
			Collider reverbCollider = zone.GetComponent<Collider>();
			if (reverbCollider != null && reverbCollider.bounds.Contains (source.m_TrackedObject.transform.position))
			{
				// A non-default zone always replaces the current choice, while a default zone is
				// taken only if nothing is chosen yet, so non-default zones win and among them the
				// last match in the list.
				if((zone.m_isDefault && chosenReverbZone == null) || !zone.m_isDefault)
					chosenReverbZone = reverbCollider;
			}
			else if (reverbCollider != null)
			{
				AkEnvironment env = reverbCollider.GetComponent<AkEnvironment> ();
				if (source.AudioObject.m_envData.activeEnvironments.Contains (env))
					source.AudioObject.OnTriggerExit (reverbCollider);
			}
		}

		// Entering happens only when the chosen environment is not already active.
		if(chosenReverbZone != null)
		{
			AkEnvironment chosenEnv = chosenReverbZone.GetComponent<AkEnvironment>();

			if (!source.AudioObject.m_envData.activeEnvironments.Contains (chosenEnv))
				source.AudioObject.OnTriggerEnter (chosenReverbZone);
		}
	}
}
