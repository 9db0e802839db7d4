/*
 * Works like a one-shot spawner: after Start disables the BubbleSpawner, the first physics step
 * with horizontal speed above m_SpawnSpeed spawns m_FruitCount bubbles, signals, hides the fake
 * fruit and disables this component.
 */
using UnityEngine;
using Discord;

public class SpawnWhenHit : MonoBehaviour {

	public Rigidbody m_rb;
	public GameObject m_RootParent;
	public GameObject m_FruitSpawner;
	BubbleSpawner m_SpawnerScript;
	public int m_FruitCount = 2;
	public GameObject m_FakeFruit;
	public float m_SpawnSpeed = 1.0f;
	GameEvent m_BubbleSpawned = new GameEvent();
	GameFloatValue m_TopSpeed = new GameFloatValue();

	void Start () {
		m_FruitSpawner = this.gameObject;
		m_SpawnerScript = m_FruitSpawner.GetComponent<BubbleSpawner>();
		m_SpawnerScript.m_MaxSpawnCount = 0;
		m_SpawnerScript.enabled = false;

	}
	
	
	void Update()
	{
		m_TopSpeed.Value = m_rb.velocity.magnitude;
	}
	void FixedUpdate()
	{
		var horizontalSpeedSq = VectorUtils.SquaredMagnitudeXZ(m_rb.velocity);
		// The test is strict: at the default 1, a horizontal speed of exactly 1 spawns nothing.
		if (horizontalSpeedSq > m_SpawnSpeed * m_SpawnSpeed)
		{
			for(int i = 0; i < m_FruitCount; i ++)
			{
				m_SpawnerScript.Spawn(true);
			}
			m_BubbleSpawned.Signal();
			m_FakeFruit.SetActive(false);
			enabled = false;
		}
	}

}
