/*
 * Records the pose when enabled and restores it when disabled, and applies m_CentreOfMass to the
 * rigidbody.
 */
using UnityEngine;

public class RBStraightener : LODResponderMonoBehaviour 
{
	private Vector3 m_OriginalPosition;
	private Quaternion m_OriginalOrientation;
	private Rigidbody m_Body;

	public Vector3 m_CentreOfMass;

	/// <summary>
	/// Returns true when there is no rigidbody; otherwise it returns true only while the body
	/// sleeps.
	/// </summary>
	public override bool CanDisable ()
	{
		if(BodyValid())
		{
			return m_Body.IsSleeping();
		}
		return true;
	}

	private bool BodyValid()
	{
		if(m_Body == null)
		{
			m_Body = GetComponent<Rigidbody>();
		}

		if(m_Body != null)
		{
			return true;
		}
		return false;
	}

	void OnEnable()
	{
		m_OriginalPosition = this.transform.position;
		m_OriginalOrientation = this.transform.rotation;
		
		if(BodyValid())
		{
			// m_CentreOfMass is given in local space and used as the body's centre of mass.
			m_Body.centerOfMass = m_CentreOfMass;
		}
	}
	
	void OnDisable()
	{
		this.transform.position = m_OriginalPosition;
		this.transform.rotation = m_OriginalOrientation;
	}
}
