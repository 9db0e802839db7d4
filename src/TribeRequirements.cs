/*
 * Keeps m_Spawner hidden until the player enters this trigger with at least one chosen requirement
 * met. The purple and tree requirements pass on entry alone; yellow needs the colour pool's yellow
 * flag, wall smashing needs 45 wall hits, and bridge lowering needs one bridge hit.
 */
using UnityEngine;

public class TribeRequirements : MonoBehaviour 
{
	public GameObject m_Spawner;
	public bool m_BePurple;
	public bool m_BeYellow;
	public bool m_SmashAWall;
	public bool m_LowerBridge;
	public bool m_DestroyTrees;
	public GameObject m_WallManagerObj;
	private WallManager m_WallManager;
	public GameObject m_ColourPoolObj;
	private ColourPool m_CoolourPool;

	// Use this for initialization
	void Start () 
	{
		m_Spawner.SetActive(false);
		// Managers are looked up only for flags set at Start, so these flags must not be switched
		// on later.
		if(m_SmashAWall || m_LowerBridge)
		{
			m_WallManager = m_WallManagerObj.GetComponent<WallManager>();
		}
		
		if(m_BeYellow)
		{
			m_CoolourPool = m_ColourPoolObj.GetComponent<ColourPool>();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag ("Player"))
		{
			if(m_BePurple)
			{
				m_Spawner.SetActive(true);
			}
			
			if(m_BeYellow && m_CoolourPool.m_IsYellow)
			{
				m_Spawner.SetActive(true);
			}

			if(m_SmashAWall && m_WallManager.m_Hits >= 45)
			{
				m_Spawner.SetActive(true);
			}
			
			if(m_LowerBridge && m_WallManager.m_bridgeHits >= 1)
			{
				m_Spawner.SetActive(true);
			}
			
			if(m_DestroyTrees)
			{
				m_Spawner.SetActive(true);
			}
				
		}
	}
}
