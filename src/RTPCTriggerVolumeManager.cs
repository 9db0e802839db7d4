/*
 * Sums occupancy deltas from trigger volumes that share an RTPC name and maps the total linearly
 * onto a value range. The result is sent to the sound engine only when it changes. Managers are
 * found as components on the MusicSync singleton's object by exact RTPC name match.
 */
using UnityEngine;
using Discord;

public class RTPCTriggerVolumeManager : MonoBehaviour
{
	public string m_RTPC = string.Empty;
	
	public int m_MaxCollection = 100;
	public int m_MinCollection = 0;
	
	public float m_MaxValue = 1.0f;
	public float m_MinValue = 0.0f;

	// cache value between all frames 
	float m_CurrentValue = -1.0f;

	int  m_Collected = 0;
	
	public static RTPCTriggerVolumeManager GetManager( string rtpc )
	{
		if( Singleton<MusicSync>.Exists )
		{
			RTPCTriggerVolumeManager[] comps = Singleton<MusicSync>.Instance.GetComponents<RTPCTriggerVolumeManager>();
			
			int count = comps.Length;
			
			for( int i = 0 ; i < count ; ++i )
			{
				if( rtpc.Equals( comps[i].m_RTPC ) )
				{
					return comps[i];
				}
			}
		}
		
		return null;
	}
	
	void UpdateValue( float value )
	{
		if( value != m_CurrentValue )
		{
			m_CurrentValue = value;
			AkSoundEngine.SetRTPCValue( m_RTPC, m_CurrentValue );
		}
	}
		
	public void UpdateCollected( int delta )
	{
		if( delta != 0 )
		{
			m_Collected += delta;
				
			// Counts below the minimum give 0, and the divisor is at least 1. For example, with
			// min 0 and max 100, a total of 25 gives 0.25, which Lerp maps to a quarter of the way
			// from m_MinValue to m_MaxValue.
			float fraction = Mathf.Max( m_Collected - m_MinCollection, 0 ) / (float)Mathf.Max( (m_MaxCollection - m_MinCollection), 1 );
			
			UpdateValue(Mathf.Lerp( m_MinValue, m_MaxValue, fraction ) );
		}
	}
}
