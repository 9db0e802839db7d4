/*
 * Routes LOD responders to sphere sets and drives those sets each frame. Responders use static
 * methods, which do nothing or return uint.MaxValue when no instance exists. Adding uses the
 * responder's ideal set if that index is valid, or else the first set whose m_MaxObjectSize
 * exceeds the sphere's radius. Each Update finds the camera of player 0's view, or of the bubbles
 * play instance when there is no session. It updates every set with that camera, then sends first
 * states to newly added responders.
 */
using UnityEngine;
using Discord;

// LOD ordered by distance reference value...
    
public interface ILODResponder
{
	Vector4		GetPositionAndRadius();
	void		OnVisibilityStateChanged(bool isVisible, int distanceBand);
	/// <summary>
	/// Receives the handle a responder holds after a swap removal; later remove and update calls
	/// must use it.
	/// </summary>
	void		OnIndexChanged(uint newHandle);
	int			GetIdealLODSet();
}

public class LODVisManager : Singleton<LODVisManager>
{
	public LODSphereSet[]	m_Sets;

	protected override void OnEnable()
	{
		base.OnEnable();

		if (BootLoader.Booted)
		{
			if (m_Sets == null || m_Sets.Length == 0)
			{
				// A single default set is created when none is configured.
				m_Sets = new LODSphereSet[1];

				m_Sets[0] = new LODSphereSet();
			}

			int count = m_Sets.Length;
			for (int i=0; i<count; i++)
			{
				m_Sets[i].OnEnable(i);
			}
		}
	}

	void OnDisable()
	{
		int count = m_Sets.Length;
		for (int i=0; i<count; i++)
		{
			m_Sets[i].OnDisable();
		}
	}

	void ApplyNewIndexes()
	{
		int count = m_Sets.Length;
		for (int i=0; i<count; i++)
		{
			m_Sets[i].ApplyNewIndexes();
		}
	}

	void Update()
	{
		if (BootLoader.Booted && m_Sets != null)
		{
			Camera mainCam = null;
			PlayerSession p = PlayerSessionManager.GetPlayer(0);
			if (p != null)
			{
				GameView v = p.GetView();
				if (v != null)
				{
					mainCam = v.GetMainCamera();
				}
			}
			else
			{
				// No player session, from bubbles it should always be the local player
				PlayInstance playInstance = BubblesGame.BubblesInstance.GetPlayInstance();
				GameView v = playInstance.View;
				if (v != null)
				{
					mainCam = v.GetMainCamera();
				}
			}

			if (mainCam != null)
			{
				int count = m_Sets.Length;
				for (int i=0; i<count; i++)
				{
					m_Sets[i].UpdateCamera(mainCam);
				}
			}

			// Delay registration

			ApplyNewIndexes();
		}
	}

	// STATIC INTERFACE

	static public uint AddResponder(ILODResponder responder)
	{
		if (Exists)
		{
			return Instance.InternalAddResponder(responder);
		}

		return uint.MaxValue;
	}

	static public void RemoveResponder(uint handle)
	{
		if (Exists)
		{
			Instance.InternalRemoveResponder(handle);
		}
	}

	static public void UpdateResponder(uint handle)
	{
		if (Exists)
		{
			Instance.InternalUpdateResponder(handle);
		}
	}

	uint InternalAddResponder(ILODResponder responder)
	{
		int count = m_Sets.Length;

		int ideal = responder.GetIdealLODSet();
		// An out-of-range ideal, such as -1, falls through to choosing a set by size.
		if (ideal >= 0 && ideal < count)
		{
			return m_Sets[ideal].AddResponder(responder);
		}

		Vector4 posRad = responder.GetPositionAndRadius();

		for (int i=0; i<count; i++)
		{
			// Sets are checked in array order. For example, a radius of 50 with limits of 100 and
			// 10000 lands in set 0.
			if (posRad.w < m_Sets[i].m_MaxObjectSize)
			{
				return m_Sets[i].AddResponder(responder);
			}
		}

		return uint.MaxValue;
	}

	void InternalRemoveResponder(uint handle)
	{
		if (BootLoader.Booted && m_Sets != null && m_Sets.Length > 0)
		{
			// The top 8 bits give the set. For example, handle 33554437 maps to set 2.
			uint set = handle >> 24;

			if (set < m_Sets.Length)
			{
				m_Sets[set].RemoveResponder(handle);
			}
		}
	}

	void InternalUpdateResponder(uint handle)
	{
		if (BootLoader.Booted && m_Sets != null && m_Sets.Length > 0)
		{
			uint set = handle >> 24;

			if (set < m_Sets.Length)
			{
				m_Sets[set].UpdatePosition(handle);
			}
		}
	}
}
