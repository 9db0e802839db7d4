/*
 * Start disables the BubbleSpawner on this object and zeroes its spawn limit, so bubbles come only
 * from explicit Spawn calls. Update publishes the body's speed. The first physics step with
 * horizontal speed at or above m_SpawnSpeed spawns m_MaxFruit bubbles, signals, hides both fake
 * fruit and disables this component, so it fires once.
 */
using UnityEngine;
using Discord;

public class SpawnBubbleWhenMoving : MonoBehaviour {

	public Rigidbody m_rb;
	public GameObject m_FruitSpawner;
	BubbleSpawner m_SpawnerScript;
	public int m_MaxFruit;
	public GameObject m_FakeFruit;
	public GameObject m_MoreFakeFruit;
	public float m_SpawnSpeed = 2.0f;
	GameEvent m_BubbleSpawned = new GameEvent();
	GameFloatValue m_TreeSpeed = new GameFloatValue();
	// Use this for initialization
	void Start () {
		m_FruitSpawner = this.gameObject;
		m_SpawnerScript = m_FruitSpawner.GetComponent<BubbleSpawner>();
		m_SpawnerScript.m_MaxSpawnCount = 0;
		m_SpawnerScript.enabled = false;

	}
	
	
	void Update()
	{
		m_TreeSpeed.Value = m_rb.velocity.magnitude;
	}
	void FixedUpdate()
	{
		var horizontalSpeedSq = VectorUtils.SquaredMagnitudeXZ(m_rb.velocity);
		// Comparing squares skips the square root; at the default 2, x and z speed must give 4 or
		// more, and vertical speed is ignored.
		if (horizontalSpeedSq >= m_SpawnSpeed * m_SpawnSpeed)
		{
			for(int i = 0; i < m_MaxFruit; i ++)
			{
				m_SpawnerScript.Spawn(true);
			}
			m_BubbleSpawned.Signal();
			m_FakeFruit.SetActive(false);
			m_MoreFakeFruit.SetActive(false);
			enabled = false;
		}
	}
}
