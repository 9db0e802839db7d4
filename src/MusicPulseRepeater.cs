/*
 * Re-emits a pulse from this object's position each time a newer pulse source triggers it.
 */
using UnityEngine;

public class MusicPulseRepeater : MusicPulseResponse {
	public int m_PulseBeatLength = 8;
	
	private int m_LastRepeatedId = -1;
	
	public override void OnTrigger(MusicPulseSource source, int note)
	{
		if(source != null)
		{
			int sourceId = source.Id;
			
			// Ids at or below the last one handled are skipped, so each source is repeated at most
			// once here.
			if(sourceId > m_LastRepeatedId)
			{	
				m_LastRepeatedId = sourceId;
				
				if(m_PulseBeatLength > 0)
				{
					// create another pulse in place of this one
					MusicPulseSource newPulse = MusicPulseSource.CreatePulse(transform.position, source.gameObject, m_PulseBeatLength, sourceId, 2.0f);	
					newPulse.IgnoreResponder(gameObject);
				}
			}
		}
	}
}
