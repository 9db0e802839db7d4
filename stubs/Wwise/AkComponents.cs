// Stand-in for the Wwise Unity integration's components: AkGameObj (the project's variant with aux sends), AkEnvironment, AkAmbient.
using System.Collections.Generic;
using UnityEngine;

// A reverb zone: a trigger collider that environment-aware emitters enter and leave.
public class AkEnvironment : MonoBehaviour
{
}

public class AkGameObjEnvironmentData
{
	public List<AkEnvironment> activeEnvironments = new List<AkEnvironment>();
	public List<Component> activePortals = new List<Component>();
	public List<AkEnvironment> auxSendValues = new List<AkEnvironment>();
}

public class AkGameObj : MonoBehaviour
{
	public AkGameObjEnvironmentData m_envData;
	public bool isEnvironmentAware;
	// Objects given to AddAuxSend, readable by tests.
	public List<GameObject> auxSendObjects = new List<GameObject>();

	public void AddAuxSend(GameObject in_AuxSendObject)
	{
		if (!auxSendObjects.Contains(in_AuxSendObject))
			auxSendObjects.Add(in_AuxSendObject);
	}

	public void RecycleAuxSendValues()
	{
		if (m_envData != null)
			m_envData.auxSendValues = new List<AkEnvironment>();
	}

	// The aux sends follow the environments the object is in.
	public void UpdateAuxSend()
	{
		if (m_envData != null && isEnvironmentAware)
			m_envData.auxSendValues = new List<AkEnvironment>(m_envData.activeEnvironments);
	}

	public void OnTriggerEnter(Collider other)
	{
		AkEnvironment env = other.GetComponent<AkEnvironment>();
		if (!isEnvironmentAware || m_envData == null || env == null || m_envData.activeEnvironments.Contains(env))
			return;
		m_envData.activeEnvironments.Add(env);
		UpdateAuxSend();
	}

	public void OnTriggerExit(Collider other)
	{
		AkEnvironment env = other.GetComponent<AkEnvironment>();
		if (m_envData != null && env != null && m_envData.activeEnvironments.Remove(env))
			UpdateAuxSend();
	}
}

// Plays its event on a game object; playingId is that play's id.
public class AkAmbient : MonoBehaviour
{
	public string eventName = "";
	public uint playingId;

	public void HandleEvent(GameObject in_gameObject)
	{
		playingId = AkSoundEngine.PostEvent(eventName, in_gameObject);
	}
}
