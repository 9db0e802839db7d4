/*
 * Fires Bullet1 at shotSpawn when the RT axis reads exactly 1 and Bullet2 for LT. Both triggers
 * share one fireRate cooldown, so when both are held, RT fires and LT waits.
 */
using Discord;
using UnityEngine;

public class Launcher : MonoBehaviour
{
	public GameObject Bullet1;
	public GameObject Bullet2;
	
	public Transform shotSpawn;
	public float fireRate;
	
	private float nextFire;

	public Vector3 m_Velocity;

	void Update ()
	{
		if (Input.GetAxis("RT") == 1.0f && Time.time > nextFire) {
			nextFire = Time.time + fireRate;
			Instantiate(Bullet1, shotSpawn.position, shotSpawn.rotation);			
		}
		if (Input.GetAxis("LT") == 1.0f && Time.time > nextFire) {
			nextFire = Time.time + fireRate;
			Instantiate(Bullet2, shotSpawn.position, shotSpawn.rotation);			
		}
	}
}
