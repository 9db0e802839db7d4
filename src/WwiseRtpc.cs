using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps a game value range onto an RTPC range (optionally flipped) and moves towards a target at a
/// limited rate. A local RTPC is sent to its SoundObject; a global one goes to the sound engine
/// while it is registered, one per name, the last registered winning.
/// </summary>
public class WwiseRtpc
{
	static Dictionary<string, WwiseRtpc> s_GlobalRtpcs = new Dictionary<string, WwiseRtpc>();

	string m_Name;
	string m_Rtpc;
	float m_InMin;
	float m_InMax;
	float m_OutMin;
	float m_OutMax;
	bool m_Flip;
	SoundObject m_SoundObject;
	/// <summary>Ramp in seconds handed to the sound engine with each value.</summary>
	float m_Interpolation;
	/// <summary>Seconds to cross the whole game range upwards; 0 is at once.</summary>
	float m_RiseTime;
	/// <summary>Seconds to cross the whole game range downwards; 0 is at once.</summary>
	float m_FallTime;

	float m_GameValue;
	float m_Value;

	/// <summary>Current value, in RTPC units.</summary>
	public float FinalValue { get { return m_Value; } }

	/// <summary>Current (smoothed) value, in game units.</summary>
	public float FinalGameValue { get { return m_GameValue; } }

	public WwiseRtpc(string name, string rtpc, float inMin, float inMax, float outMin, float outMax, bool flip,
	                 SoundObject soundObject, float interpolation, float riseTime, float fallTime)
	{
		m_Name = name;
		m_Rtpc = rtpc;
		m_InMin = inMin;
		m_InMax = inMax;
		m_OutMin = outMin;
		m_OutMax = outMax;
		m_Flip = flip;
		m_SoundObject = soundObject;
		m_Interpolation = interpolation;
		m_RiseTime = riseTime;
		m_FallTime = fallTime;
		m_GameValue = inMin;
		m_Value = Map(inMin);
	}

	public static WwiseRtpc CreateGlobalRtpc(string name, string rtpc, float inMin, float inMax, float outMin, float outMax,
	                                         bool flip, float interpolation, float riseTime = 0f, float fallTime = 0f, bool register = false)
	{
		WwiseRtpc result = new WwiseRtpc(name, rtpc, inMin, inMax, outMin, outMax, flip, null, interpolation, riseTime, fallTime);
		if (register)
		{
			RegisterGlobalRtpc(result);
		}
		return result;
	}

	/// <summary>
	/// Makes this the global RTPC of its name; it sends from its next change on.
	/// </summary>
	public static void RegisterGlobalRtpc(WwiseRtpc rtpc)
	{
		s_GlobalRtpcs[rtpc.m_Name] = rtpc;
	}

	/// <summary>
	/// Stops a global RTPC from sending; another registered under the same name is left alone.
	/// </summary>
	public static void DestroyGlobalRtpc(WwiseRtpc rtpc)
	{
		WwiseRtpc registered;
		if (rtpc != null && s_GlobalRtpcs.TryGetValue(rtpc.m_Name, out registered) && registered == rtpc)
		{
			s_GlobalRtpcs.Remove(rtpc.m_Name);
		}
	}

	public static IEnumerator RunRtpc(WwiseRtpc rtpc, float target, bool destroyAtEnd)
	{
		return rtpc.RunRtpc(target, destroyAtEnd);
	}

	/// <summary>
	/// Moves to the target one frame at a time, then destroys the global RTPC if asked.
	/// </summary>
	public IEnumerator RunRtpc(float target, bool destroyAtEnd)
	{
		while (Update(target))
		{
			yield return null;
		}
		if (destroyAtEnd)
		{
			DestroyGlobalRtpc(this);
		}
	}

	/// <summary>
	/// Jumps to a game value and sends it.
	/// </summary>
	public void SetValue(float gameValue)
	{
		m_GameValue = gameValue;
		Send();
	}

	/// <summary>
	/// Steps towards the target by this frame's share of the rise or fall time and sends the result.
	/// Returns true while the target is not yet reached.
	/// </summary>
	public bool Update(float target)
	{
		float time = (target > m_GameValue) ? m_RiseTime : m_FallTime;
		float range = Mathf.Abs(m_InMax - m_InMin);
		if (time <= 0f || range <= 0f)
		{
			m_GameValue = target;
		}
		else
		{
			m_GameValue = Mathf.MoveTowards(m_GameValue, target, range * Time.deltaTime / time);
		}
		Send();
		return m_GameValue != target;
	}

	float Map(float gameValue)
	{
		float t = (m_InMax != m_InMin) ? Mathf.Clamp01((gameValue - m_InMin) / (m_InMax - m_InMin)) : 0f;
		if (m_Flip)
		{
			t = 1f - t;
		}
		return m_OutMin + (m_OutMax - m_OutMin) * t;
	}

	void Send()
	{
		m_Value = Map(m_GameValue);
		if (m_SoundObject != null)
		{
			m_SoundObject.HandleFloatEvent(m_Rtpc, m_Value, m_Interpolation);
		}
		else
		{
			WwiseRtpc registered;
			if (s_GlobalRtpcs.TryGetValue(m_Name, out registered) && registered == this)
			{
				AkSoundEngine.SetRTPCValue(m_Rtpc, m_Value, null, (int)(m_Interpolation * 1000f));
			}
		}
	}
}
