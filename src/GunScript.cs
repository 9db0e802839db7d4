/// <summary>
/// Turns toward m_Target and fires at it on two independent timers while the target is within
/// m_Range. The aim is re-chosen every m_TargetDelay with a random per-axis offset. Shots either
/// launch a m_ToThrow instance forward or sweep a sphere along the facing direction and kill
/// bubbles in its path.
/// </summary>
public class GunScript : UnityEngine.MonoBehaviour
{

	public UnityEngine.GameObject m_Target = null;
	public UnityEngine.Vector3 m_TargetOffset = Discord.VectorUtils.zero3;
	public float m_TargetDelay;
	public float m_ShootDelay;
	public float m_Range;
	public float m_Radius;
	public UnityEngine.GameObject m_ToThrow = null;
	private float m_ShootTimer = 0;
	private float m_TargetTimer = 0;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_Target == null)
		{
			return;
		}
		// check for distance
		float dist = (m_Target.transform.position - transform.position).magnitude;
		// The timers only advance while the target is in range, and leaving range zeroes both, so
		// a returning target waits the full delays again.
		if (dist < m_Range)
		{
			// progress timer
			m_ShootTimer += UnityEngine.Time.deltaTime;
			m_TargetTimer += UnityEngine.Time.deltaTime;
			// check target
			if (m_TargetTimer > m_TargetDelay)
			{
				// A random point in the unit sphere is scaled per axis, so an offset of (2,0,0)
				// jitters the aim up to 2 units sideways only, and a zero offset aims exactly.
				UnityEngine.Vector3 offs = UnityEngine.Random.insideUnitSphere;
				offs.Scale(m_TargetOffset);
				// make look at
				transform.LookAt(m_Target.transform.position + offs);
				// reset
				m_TargetTimer = 0;
			}
			// shoot
			if (m_ShootTimer > m_ShootDelay)
			{
				Shoot();
				// reset
				m_ShootTimer = 0;
			}
		}
		else
		{
			// reset timers
			m_ShootTimer = 0;
			m_TargetTimer = 0;
		}
	}
	
	/// <summary>
	/// Orders hits by ascending distance for Array.Sort.
	/// </summary>
	public int CompareHits(UnityEngine.RaycastHit x, UnityEngine.RaycastHit y)
	{
		if (x.distance > y.distance)
			return 1;
		else if (x.distance == y.distance)
			return 0;
		else
			return -1;
	}
	
	void Shoot()
	{
		if (m_ToThrow != null)
		{
			ShootObject();
		}
		else
		{
			ShootRay();
		}
	}
	
	void ShootObject()
	{
		// The projectile spawns one unit ahead along the facing direction so it starts clear of
		// the gun.
		UnityEngine.GameObject spawn = UnityEngine.Object.Instantiate
			(m_ToThrow, 
		 	 transform.position + transform.forward, 
		 	 transform.rotation);
		Bubble bub = spawn.GetComponent<Bubble>();
		if (bub)
		{
			// The lifetime grows with range, so a range of 100 gives KillIn(20).
			bub.AddVelocity(transform.forward * 30);
			// most of range
			bub.KillIn(m_Range / 10 + 10);
		}
	}
	
	void ShootRay()
	{
		float dist = m_Range;
		UnityEngine.RaycastHit[] hits = UnityEngine.Physics.SphereCastAll
			(transform.position, m_Radius, transform.forward, m_Range);
		// SphereCastAll returns hits in no fixed order, so sorting them makes the loop handle the
		// nearest first.
		System.Array.Sort(hits, CompareHits);
		foreach(var hit in hits)
		{
			// Bubbles are killed and the sweep continues through them, while triggers and
			// colliders in the gun's own hierarchy are passed over. The first other collider ends
			// the loop, so bubbles behind it survive.
			Bubble b = hit.collider.GetComponent<Bubble>();
			if (b != null)
			{
				b.KillIn(0);
				continue;
			}
			// skip sensors
			if (hit.collider.isTrigger)
				continue;
			// hit self
			if (hit.transform.root == transform.root)
				continue;
			dist = hit.distance;
			break;
		}
	}
	
}
