/*
 * On enable, moves this object to the model's world position and rotation and sets its local scale
 * so that its world scale matches the model's.
 */
using UnityEngine;

public class TransformCopier : MonoBehaviour
{
	public GameObject m_Model = null;

	void OnEnable()
	{
		if (m_Model != null)
		{
			transform.position = m_Model.transform.position;
			transform.rotation = m_Model.transform.rotation;
			// A model world scale of 4 under a parent world scale of 2 gives a local scale of 2.
			transform.localScale = new Vector3(m_Model.transform.lossyScale.x / transform.parent.lossyScale.x, 
				                               m_Model.transform.lossyScale.y / transform.parent.lossyScale.y,
				                               m_Model.transform.lossyScale.z / transform.parent.lossyScale.z);
		}
	}
}
