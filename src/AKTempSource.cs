/*
 * Wraps one pooled GameObject used as a Wwise emitter: it holds a fixed pose or copies a tracked
 * object's pose, and toggles environment awareness with a kinematic trigger sphere and aux-send
 * data. AKTempSourceManager creates it through Init, refiles it as tracking changes, calls
 * ApplyTracking each frame while it is tracked, and calls Reset before pooling or HandleDestroy on
 * shutdown.
 */
using UnityEngine;
using Discord;

public class AKTempSource : DListNode<AKTempSource>
{
	public GameObject m_Source = null;
	public GameObject m_TrackedObject = null;
	AkGameObj m_AKObject = null;
	/// <summary>
	/// Set once in Init; Reset writes it back onto the GameObject.
	/// </summary>
	string m_OriginalName = null;

	public GameObject SourceObject {
		get {return m_Source;}
	}

	public AkGameObj AudioObject {
		get 
		{ 
			if (m_AKObject == null)
			{
				m_AKObject = m_Source.CheckForOrAddComponent<AkGameObj>();	
			}
			return m_AKObject;
		}

	}

	public void Init(GameObject source) {
		m_OriginalName = source.name;
		m_Source = source;
	}

	public void Start(bool enviroAware) {
		SetEnvironmentalAware(enviroAware);
	}

	public void Reset() 
	{
		if (m_Source != null)
		{
			m_Source.name = m_OriginalName;
			m_TrackedObject = null;
			if (m_AKObject && m_AKObject.m_envData != null)
			{
				m_AKObject.m_envData.activeEnvironments.Clear();
				m_AKObject.m_envData.activePortals.Clear();
				m_AKObject.RecycleAuxSendValues();
				m_AKObject.UpdateAuxSend();
			}
		}
	}

	public void HandleDestroy() 
	{
		// Reset must run while m_AKObject and m_Source still exist, and the component is destroyed
		// before the GameObject that holds it.
		Reset();
		m_TrackedObject = null;
		m_AKObject.CorrectDestroy();
		m_AKObject = null;
		m_Source.CorrectDestroy();
		m_Source = null;
	}

	public void TrackObject(GameObject obj) 
	{
		if (obj != m_TrackedObject)
		{
			m_TrackedObject = obj;
			// Snaps to the new target now rather than at the manager's next Update, then lets the
			// manager refile this node.
			ApplyTracking();
			AKTempSourceManager.UpdateTrackingMembership(this);
		}
	}

	public void SetPosRot(Vector3 pos, Quaternion rot) 
	{
		if (m_Source != null)
		{
			m_Source.transform.position = pos;
			m_Source.transform.rotation = rot;
		}
	}

	public bool ApplyTracking() 
	{
		if (m_TrackedObject != null)
		{
			SetPosRot(m_TrackedObject.transform.position, m_TrackedObject.transform.rotation);

			return true;
		}

		// False also for a tracked GameObject that Unity has destroyed; the manager's Update then
		// moves the node to its static list.
		return false;
	}

	public void SetEnvironmentalAware(bool value) 
	{
		if (value)
		{
			Rigidbody sourceBody = m_Source.gameObject.CheckForOrAddComponent<Rigidbody>();
			SphereCollider sourceCollider = m_Source.gameObject.CheckForOrAddComponent<SphereCollider>();
			sourceBody.isKinematic = true;
			sourceBody.useGravity = false;
			sourceCollider.radius = 1.0f;
			sourceCollider.isTrigger = true;
			m_Source.gameObject.layer = LayerMask.NameToLayer("Sound");

			if (AudioObject.isEnvironmentAware == false)
			{
				AudioObject.isEnvironmentAware = true;
				AudioObject.m_envData = new AkGameObjEnvironmentData();
				AudioObject.AddAuxSend(m_Source);
				AudioObject.UpdateAuxSend();
			}


		}
		else 
		{
			m_Source.gameObject.RemoveComponent<Rigidbody>();
			m_Source.gameObject.RemoveComponent<SphereCollider>();
			if (AudioObject.m_envData != null)
			{
				AudioObject.isEnvironmentAware = false;
				AudioObject.m_envData.activeEnvironments.Clear();
				AudioObject.m_envData.activePortals.Clear();
				AudioObject.m_envData.auxSendValues = null;
				AudioObject.UpdateAuxSend();
			}

		}
	}
}
