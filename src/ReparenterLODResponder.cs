/*
 * Moves m_TargetChild under this object when enabled and under m_DisabledParent in PreDisable,
 * keeping its world transform both times.
 */
using UnityEngine;

public class ReparenterLODResponder : LODResponderMonoBehaviour {

	public Transform m_DisabledParent;
	public Transform m_TargetChild;

	void OnEnable()
	{
		if (m_TargetChild != null && m_TargetChild.parent != transform)
		{
			m_TargetChild.SetParent(transform, true);
		}
	}

	public override void PreDisable ()
	{
		if (m_TargetChild != null)
		{
			m_TargetChild.SetParent(m_DisabledParent, true);
		}
	}
}
