/*
 * Draws a short-lived vertical light streak and a stretch on a target transform each time a pulse
 * is triggered. TriggerPulse stamps a start time, and PulseRatio turns the time since then into a
 * value that falls from 1 to 0 over half a second. A coroutine calls UpdateRatio once per frame
 * until that value reaches 0. UpdateRatio builds the LineRenderer the first time the shared pulse
 * material exists, then sets its length, alpha, width and the scaler's size from the ratio.
 */
using UnityEngine;
using System.Collections;

public class MinionPulseEffect : MonoBehaviour {
	private const float c_PulseTimeLength = 0.5f;
	
	public Transform m_PulseScaler;
	public float m_PulseLightWidth = 0.5f;
	public Color m_PulseLightColor = Color.yellow;
	
	private bool m_Pulsing;
	
	private float m_PulseStartTime;
	private GameObject m_PulseLineObject;
	private LineRenderer m_PulseLine;
	private Vector3 m_PulseOriginalScale = Discord.VectorUtils.one3;
	private CoinMinionSpawner m_minion;
	
	/// <summary>
	/// Linear fade from 1 to 0 over c_PulseTimeLength; 0.2 s after a trigger it is 1 - 0.2/0.5 =
	/// 0.6. A start time of 0 means no pulse has been triggered yet, so it reads 0.
	/// </summary>
	public float PulseRatio
	{
		get 
		{ 
			if(m_PulseStartTime > 0)
			{
				float timeElapsed = Time.time - m_PulseStartTime;
				if(timeElapsed < c_PulseTimeLength)
				{
					return 1.0f - ( (timeElapsed) / c_PulseTimeLength);
				}
			}
			
			return 0.0f;
		}
	}
	
	public void TriggerPulse()
	{
		// The start time is stamped even while a pulse is running, so a repeat trigger restarts
		// the fade inside the existing coroutine instead of starting a second one.
		m_PulseStartTime = Time.time;
		
		// m_minion is only found in Start after boot, so until then, or once the minion has
		// popped, no pulse is shown.
		if(!m_Pulsing && gameObject.activeInHierarchy && m_minion != null && !m_minion.Popped)
		{
			StartCoroutine(HandlePulse());
		}
	}
	
	private IEnumerator HandlePulse()
	{
		m_Pulsing = true;
		while(PulseRatio > 0)
		{
			UpdateRatio();
			yield return null;
		}
		
		// The line may never have been built if the material was missing on every frame.
		if(m_PulseLine)
		{
			m_PulseLine.enabled = false;
		}
		m_Pulsing = false;
	}
	
	void OnDisable()
	{
		// A coroutine cut off by deactivation never reaches its own reset, so the flag is cleared
		// here to let TriggerPulse start a fresh one.
		m_Pulsing = false;
	}
	
	void Start()
	{
		if (Discord.BootLoader.Booted)
		{
			m_PulseOriginalScale = Discord.VectorUtils.one3;
			if(m_PulseScaler)
			{
				// The scale is captured before any pulse changes it; every pulse multiplies this
				// value, not the current scale.
				m_PulseOriginalScale = m_PulseScaler.localScale;
			}
			
			// Passing true also searches inactive children.
			m_minion = GetComponentInChildren<CoinMinionSpawner>(true);
			
			UpdateRatio();
		}
	}
	
	void UpdateRatio()
	{
		if(m_PulseLineObject == null && Discord.Singleton<MusicSync>.Instance.m_LightPulseMaterial != null)
		{
			m_PulseLineObject = new GameObject("MinionLineRenderer");
			m_PulseLineObject.transform.SetParent(transform, false);
			m_PulseLine = m_PulseLineObject.AddComponent<LineRenderer>();
			
			m_PulseLine.material = Discord.Singleton<MusicSync>.Instance.m_LightPulseMaterial;
			m_PulseLine.startWidth = m_PulseLightWidth * 3;
			m_PulseLine.endWidth = m_PulseLightWidth * 3;
			m_PulseLine.startColor = m_PulseLightColor;
			m_PulseLine.endColor = m_PulseLightColor;
			
			m_PulseLine.positionCount = 2;
		}
		
		if (m_PulseLine != null)
		{
			if(PulseRatio > 0)
			{		
				m_PulseLine.enabled = true;
				Color startColor = m_PulseLightColor;
				// elapsedRatio is the elapsed fraction, 0 to 1, so the line grows while alpha and
				// width shrink.
				float elapsedRatio = (1 - PulseRatio);
				startColor.a = PulseRatio * 0.25f;
				// With width 0.5 and elapsedRatio 0, the line runs from 0.225 below to 0.45 above
				// the object, growing toward 4.725 and 9.45 as the pulse ends.
				Vector3 start = transform.position - (transform.up * m_PulseLightWidth * 9f * (elapsedRatio + 0.05f));
				Vector3 end = transform.position + (transform.up * m_PulseLightWidth * 18f * (elapsedRatio + 0.05f));
				
				m_PulseLine.startColor = startColor;
				m_PulseLine.endColor = startColor;
				m_PulseLine.SetPosition(0, start);
				m_PulseLine.SetPosition(1, end);
				m_PulseLine.startWidth = m_PulseLightWidth * PulseRatio * 3.0f;
				m_PulseLine.endWidth = m_PulseLightWidth * PulseRatio * 3.0f;
				
				if(m_PulseScaler)
				{
					// Rises fast (10x) and falls slowly (1.1x); the two meet near elapsedRatio
					// 0.099, a factor of about 0.99, so y nearly doubles and x and z reach about
					// 1.25x. It nears 0 as the pulse ends.
					float scaleFactor = Mathf.Min(elapsedRatio * 10, (1 - elapsedRatio) * 1.1f);
					float x_Scale = 1.0f + scaleFactor * 0.25f;
					float y_Scale = 1.0f + scaleFactor;
					float z_Scale = 1.0f + scaleFactor * 0.25f;
					
					m_PulseScaler.localScale = 
					  new Vector3(m_PulseOriginalScale.x * x_Scale, 
								  m_PulseOriginalScale.y * y_Scale, 
					              m_PulseOriginalScale.z * z_Scale);
				}
			}
			else 
			{
				m_PulseLine.enabled = false;
			}
		}
	}
}
