/*
 * In LateUpdate, pushes this object's world position, rotation and scale onto m_Target, writing
 * each one only when it differs beyond a small tolerance.
 */
using UnityEngine;

public class TransformProxy : MonoBehaviour
{
	public GameObject m_Target = null;

	bool changeVec3( Vector3 target, Vector3 source)
	{
		var dist = Discord.VectorUtils.DistanceSq(target, source);
		// This is a squared distance, so 1e-5 equals a distance of about 0.0032 units.
		return dist > 1e-5f;
	}

	bool changeQuat(Quaternion target, Quaternion source)
	{
		var dot = Quaternion.Dot(target, source);
		// A dot product near 1 means nearly the same unit rotation; any value below 1 - 1e-5
		// counts as a change.
		return dot < 1.0f - 1e-5f;
	}

	void LateUpdate()
	{
		if (m_Target != null)
		{
			if(changeVec3(m_Target.transform.position, transform.position))
			{
				m_Target.transform.position = transform.position;
			}
			
			if(changeQuat(m_Target.transform.rotation, transform.rotation))
			{
				m_Target.transform.rotation = transform.rotation;
			}
			
			// Without a parent, local scale is world scale, so our world scale is copied as it is.
			if(m_Target.transform.parent == null)
			{
				if(changeVec3(m_Target.transform.localScale, transform.lossyScale))
				{
					m_Target.transform.localScale = transform.lossyScale;
				}
			}
			else
			{
				Vector3 parentScale = m_Target.transform.parent.transform.lossyScale;
				Vector3 ourScale = transform.lossyScale;
				// Divides by the parent's world scale so the target's world scale matches ours. A
				// parent at 2 and ours at 6 gives a local scale of 3.
				Vector3 correctScale = new Vector3(ourScale.x / parentScale.x, 
				                                   ourScale.y / parentScale.y,
				                                   ourScale.z / parentScale.z);
				
				if(changeVec3(m_Target.transform.localScale, correctScale))
				{
					m_Target.transform.localScale = correctScale;
				}
			}
		}
	}
}
