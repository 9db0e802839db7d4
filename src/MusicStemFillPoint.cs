using UnityEngine;

/// <summary>
/// One orb slot of a MusicStemSource: its floor and sky positions, current scale and the orbs shown.
/// </summary>
public class MusicStemFillPoint
{
	public Vector3 m_FloorLoc;
	public Vector3 m_SkyLoc;
	public float m_CurrentScale;
	public GameObject m_SkyBall;
	public GameObject m_FloorBall;
	public Rigidbody m_FloorBody;
}
