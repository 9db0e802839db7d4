/*
 * Holds a trail a set height above the avatar's feet, with no rotation. Kill freezes it in place,
 * waits the trail's lifetime so it fades out, then returns the object to the pool.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class PlayerSandTrail : MonoBehaviour
{
	// Height above hip/feet
	public float		m_TrailHeight = 0.1f;

	private Avatar		m_Avatar;
	private bool		m_Killing;

	private TrailRenderer	m_Trail;
	
	
	void OnEnable()
	{
		m_Avatar = GetComponentInParent<Avatar>();
		m_Trail = GetComponent<TrailRenderer>();
	}


	void LateUpdate()
	{
		if (m_Avatar != null && !m_Killing)
		{
			// position above feet - no rotation!
			
			var pos = m_Avatar.EyePosition;
			pos.y -= m_Avatar.EyeRadius;
			pos.y += m_TrailHeight;
			
			transform.position = pos;
		}
	}


	public void Kill()
	{
		if (!m_Killing)
		{
			m_Killing = true;
			
			StartCoroutine(PlayerSandTrail_WaitAndKill(m_Trail.time));
		}
	}
	
	private IEnumerator PlayerSandTrail_WaitAndKill(float wait)
	{
		yield return YieldUtils.Seconds(wait);
		
		// Reset before pooling, so a reused object follows the avatar again.
		m_Killing = false;

		Discord.ObjectPoolManager.Push(gameObject);
	}
}
