/*
 * Pushes m_Value into the named Wwise RTPC at start and whenever the value is edited in the
 * inspector, but only once booted.
 */
using UnityEngine;
using Discord;

public class RTPCSetter : MonoBehaviour
{
	[Range(0.0f,1.0f)]
	public float m_Value;
	public string m_RTPC = string.Empty;
	
	void UpdateValue()
	{
		AkSoundEngine.SetRTPCValue(m_RTPC, m_Value);
	}
	
	void Start()
	{
		if( BootLoader.Booted )
		{
			UpdateValue();
		}
	}
	
	void OnValidate()
	{
		if( BootLoader.Booted )
		{
			UpdateValue();
		}
	}
}
