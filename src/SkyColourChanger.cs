/*
 * Each frame copies m_SkyColourBlend, clamped to -1..1, into the ground effect, falling back to
 * MusicStemGroundEffects.Instance when none is assigned.
 */
using UnityEngine;

public class SkyColourChanger : MonoBehaviour {

	public MusicStemGroundEffects m_GroundEffect;
	public float m_SkyColourBlend;
	
	void Update () 
	{
		{
			if (m_GroundEffect == null)
				m_GroundEffect = MusicStemGroundEffects.Instance;

			if (m_GroundEffect != null)
			{
				m_GroundEffect.m_SkyColourBlend = Mathf.Clamp(m_SkyColourBlend, -1.0f, 1.0f);
			}
		}
	}
	
}
