/*
 * Allows LOD disabling unless a LightOscillator on the same object exists and is marked dirty.
 */
using UnityEngine;

public class LODResponder_LightOscillator : LODResponderMonoBehaviour
{
	LightOscillator		m_Oscillator;

	void Awake()
	{
		m_Oscillator = GetComponent<LightOscillator>();
	}

	public override bool CanDisable()
	{
		if (m_Oscillator == null || m_Oscillator.m_IsDirty == false)
		{
			return true;
		}

		return false;
	}
}
