/*
 * Keeps a particle system at the avatar's feet. It plays only while the avatar is both on the
 * ground and over sand, and it checks about ten times a second.
 */
using UnityEngine;
using Discord;

public class PlayerSandParticles : MonoBehaviour
{
	public float				m_Height = 0.0f;

	private Avatar				m_Avatar;
	
	private ParticleSystem		m_ParticleSystem;

	private bool				m_OnSand = false;
	
	void Awake()
	{
		m_Avatar = GetComponentInParent<Avatar>();
		m_ParticleSystem = GetComponent<ParticleSystem>();
	}


	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			StartCoroutine(PlayerSandParticles_OccasionalUpdate());
		}
	}

	void OnSand(bool onSand)
	{
		// Play and Stop are called only when the state changes.
		if (onSand != m_OnSand)
		{
			m_OnSand = onSand;

			if (m_ParticleSystem)
			{
				if (onSand)
				{
					m_ParticleSystem.Play();
				}
				else
				{
					m_ParticleSystem.Stop();
				}
			}
		}
	}
	void OnDisable()
	{
		OnSand(false);
	}
	
	private System.Collections.IEnumerator PlayerSandParticles_OccasionalUpdate()
	{
		while (m_Avatar != null)
		{
			var newLocalPosition = VectorUtils.zero3;
			// Dividing by the world scale keeps the offset in world units. For example, radius
			// 0.5, height 0.1 and scale 2 give a local y of -0.2.
			newLocalPosition.y = (-m_Avatar.EyeRadius + m_Height) / transform.lossyScale.y;
			transform.localPosition = newLocalPosition;
			
			OnSand(m_Avatar.State.CheckAll(AvatarStateFlag.OnGround | AvatarStateFlag.OverSand));
			
			// A random interval between 0.08 and 0.12 seconds spreads the checks across frames.
			yield return YieldUtils.Seconds(Random.Range(0.08f, 0.12f));
		}
	}
}
