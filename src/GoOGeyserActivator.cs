using UnityEngine;

#pragma warning disable 0168
#pragma warning disable 0219 

public class GoOGeyserActivator : Discord.ExtendedMonoBehaviour
{
    public GameObject m_windObject;
    private TimedWind m_TimedWind;
	
    void Start()
    {
        m_TimedWind = m_windObject.GetComponent<TimedWind>();
    }
	
    void OnTriggerEnter(Collider other)
    {
        // The wind is started only while m_IsDoingStuff is false; entering during a running
        // cycle marks the player close, so the cycle repeats.
        if(other.CompareTag("Player"))
        {
            m_TimedWind.m_IsClose = true;
            if (!m_TimedWind.m_IsDoingStuff)
                m_TimedWind.StartTheThing();
        }
	}
	
	void OnTriggerExit(Collider other)
    {
		if(other.CompareTag("Player"))
		{
			// Cleared on exit so the wind component sees the player has left.
			m_TimedWind.m_IsClose = false;
		}
	}

}
