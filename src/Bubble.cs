/*
 * A pooled, physics-driven bubble that registers itself with BubbleManager while enabled and
 * exchanges state with other code through a BubbleThreadData snapshot. Each step, PrePhysicsUpdate
 * copies position, velocity, tuning and size into the snapshot. Once the snapshot has been
 * processed, PostPhysicsUpdate applies the computed velocity change; ApplyCollisionImpulses first
 * applies the collision impulse and then does the same. When the bubble is taken from the pool,
 * Popped copies tuning from the prefab again and draws a new random size. KillIn and KillNow hand
 * the object back to the pool instead of destroying it.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class Bubble : ExtendedMonoBehaviour, IPoolObject
{
	public float 	m_DragCoeff=2f;
	public float 	m_DragMaxSpeed=10;
	public Vector3	m_Gravity=new Vector3(0,-10,0);

	public float	m_OwnedDragCoeff=2f;
	public float	m_OwnedDragMaxSpeed=6;

	public float	m_OwnedWindStrength=0.2f;
	public float	m_WindStrength=0.2f;

	public float	m_BuoyantDragMaxSpeed=3;
	public float	m_BuoyantDragCoeff=2f;

	public float	m_CurrentStrength=1f;
	
	public float 	m_Restitution=0.1f;
		
	public float 	m_ForceConstant=1;

	private float 	m_Volume;
	
	public float 	m_Mass=1;
	public float 	m_SizeVariation=0.1f;
	public float 	m_Attraction=1;

	private float	m_StartTime;

    public int  m_Genus;

    [System.NonSerialized]
    public bool  m_Owned=false;
    
	[System.NonSerialized]
	public float m_UnmodifiedScale=1;
    [System.NonSerialized]
    public bool m_orphan = true;
    [System.NonSerialized]
    public float m_orphanDropTime=0;
    [System.NonSerialized]
    public float m_DropDeadline=0;

    private Rigidbody m_Body;
    private SphereCollider m_SphereCollider;
    [System.NonSerialized]
    public BubbleSpawner m_SpawnedBy;
    [System.NonSerialized]
    public Renderer[] m_Renderers;

    private float m_RandomSizeMod = 1; 
    
    /// <summary>
    /// Fetches and caches the Rigidbody on first use, because Awake only caches it when
    /// BootLoader.Booted is set.
    /// </summary>
    public Rigidbody Body
    {
        get
        {
            if(m_Body==null)
            {
                m_Body=GetComponent<Rigidbody>();
            }
		    return m_Body;
        }
    }

    /// <summary>
    /// Seconds since the last OnEnable, so a pooled bubble's age restarts each time it is reused.
    /// </summary>
    public float Age
    {
        get
        {
            return Time.time - m_StartTime;
        }
    }

    /// <summary>
    /// Resets a reused instance to match the prefab it came from: tuning, ownership flags and genus
    /// are copied, the drop deadline is cleared, and a new size factor is drawn before rescaling to
    /// the prefab's x scale.
    /// </summary>
    void IPoolObject.Popped( GameObject fromPrefab )
    {
        Bubble BubbleData = fromPrefab.GetComponent<Bubble>();
        if (BubbleData)
        {
            m_WindStrength  = BubbleData.m_WindStrength;
            m_OwnedWindStrength = BubbleData.m_OwnedWindStrength;
            m_CurrentStrength = BubbleData.m_CurrentStrength;
            m_Gravity       = BubbleData.m_Gravity;
            m_Owned         = BubbleData.m_Owned;
            m_ChangeOwned   = BubbleData.m_ChangeOwned;
            m_ChangeTime    = BubbleData.m_ChangeTime;
            m_Genus     = BubbleData.m_Genus;
            
            m_Attraction    = BubbleData.m_Attraction;
            m_DropDeadline  = 0f;
            m_RandomSizeMod = GetRandomSizeModifier();
            UpdateScale(fromPrefab.transform.localScale.x);
        }

        Rigidbody body = Body;
        Rigidbody fromBody = BubbleData.Body;
        if (body && fromBody)
        {
            body.isKinematic = fromBody.isKinematic;
        }

        // Passing null removes any per-renderer property overrides left over from this object's
        // previous use.
        Renderer[] components = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < components.Length; i++)
        {
            components[i].SetPropertyBlock(null);
        }
    }

    public void RandomiseVelocity( float scale )
    {
        m_Body = GetComponent<Rigidbody>();
        m_Body.velocity = (Random.insideUnitSphere) * scale;
    }
    
    /// <summary>
    /// Returns a factor centred on 1: with m_SizeVariation at 0.1, Random.value 0 gives 0.9 and
    /// Random.value 1 gives 1.1.
    /// </summary>
    public float GetRandomSizeModifier()
    {
        return (1f + (2f * m_SizeVariation * (Random.value - 0.5f)));
    }
    
    /// <summary>
    /// Scale is kept uniform, taken from the x component. Volume is the cube of the scaled collider
    /// radius times a fixed factor, or 1 when no SphereCollider was cached; for example, newScale 2
    /// with factor 1.05 and radius 0.5 gives a scaled radius of 1.05.
    /// </summary>
    public void UpdateScale(float newScale)
    {
        m_UnmodifiedScale = newScale;
        float modifiedScale = (newScale * m_RandomSizeMod);
        
        transform.localScale = new Vector3(modifiedScale, modifiedScale, modifiedScale);
        if(m_SphereCollider != null)
        {
            float scaledRadius = modifiedScale * m_SphereCollider.radius;
            m_Volume = scaledRadius * scaledRadius * scaledRadius * 4.18879f;
        }
        else
        {
            m_Volume = 1;
        }
    }
    
    /// <summary>
    /// All caching is skipped before boot, which leaves m_SphereCollider null, so the volume falls
    /// back to 1.
    /// </summary>
    void Awake()
    {
        if (BootLoader.Booted)
        {
            m_SphereCollider = GetComponent<SphereCollider>();
            m_Body = GetComponent<Rigidbody>();
            m_RandomSizeMod = GetRandomSizeModifier();
            UpdateScale(transform.localScale.x);
            m_Renderers = GetComponentsInChildren<Renderer>();
        }
    }
    void OnEnable()
    {
        if(BootLoader.Booted)
        {
            BubbleManager.AddBubble(this);
        }
        // Set on every enable, booted or not, so Age is measured from activation.
        m_StartTime = Time.time;
    }
    
    Coroutine m_KillCoRoutine;

    void OnDisable()
    {
        // Drops the stored handle so that a later KillIn does not try to stop a coroutine started
        // before this disable.
        m_KillCoRoutine = null;
        if (BootLoader.Booted)
        {
            // The spawner is told once and the reference is then cleared, so a repeated disable
            // cannot report the same bubble twice.
            if (m_SpawnedBy != null)
            {
                m_SpawnedBy.BubbleDestroyed();
                m_SpawnedBy = null;
            }
            BubbleManager.RemoveBubble(this);
        }
    }
    [System.NonSerialized]
    public float 	m_ChangeTime = float.MaxValue;
    [System.NonSerialized]
    public bool 	m_ChangeOwned;
    public void 	RemoveCallback(){}
    public void 	AddCallback(){    }
    void OnDestroy(){}

    /// <summary>
    /// Copies everything the threaded step needs into data on the main thread and zeroes the
    /// impulse accumulator for this step.
    /// </summary>
    public void PrePhysicsUpdate(BubbleThreadData data)
    {
        data.m_CachedPosition = transform.position;
        data.m_CachedVelocity = m_Body.velocity;
        data.m_RequiredImpulse = VectorUtils.zero3;        
        data.m_Age = Age;
        data.m_DragMaxSpeed = m_DragMaxSpeed;
        data.m_DragCoeff = m_DragCoeff;
        data.m_Gravity = m_Gravity;
        data.m_OwnedDragMaxSpeed = m_OwnedDragMaxSpeed;
        data.m_OwnedDragCoeff = m_OwnedDragCoeff;
        data.m_WindStrength = m_WindStrength;
        data.m_OwnedWindStrength = m_OwnedWindStrength;
        data.m_BuoyantDragMaxSpeed = m_BuoyantDragMaxSpeed;
        data.m_BuoyantDragCoeff = m_BuoyantDragCoeff;
        // The global override only raises the buoyant speed cap to 50; the coefficient stays this
        // bubble's own.
        if( BubbleManager.m_OverrideBuoyancyDrag )
        {
            data.m_BuoyantDragMaxSpeed = 50f;
        }        
        data.m_CurrentStrength = m_CurrentStrength;
        data.m_Mass = m_Mass;
        data.m_FixedDeltaTime = Time.fixedDeltaTime;
        data.m_Volume = m_Volume;
        data.m_Genus = m_Genus;

		// Attraction stays zero until m_DropDeadline has passed; Popped resets the deadline to 0,
		// so a reused bubble is attracted at once.
		data.m_Attraction = (Time.time < m_DropDeadline) ? 0 : m_Attraction;

        if (m_SphereCollider != null)
        {
            // Relies on the uniform scale that UpdateScale keeps, so the x component stands for
            // all axes.
            data.m_Radius = m_SphereCollider.radius * transform.localScale.x;
        }
        else
        {
            data.m_Radius = 1;
        }
        data.m_GraphicalRadius = 0.5f * transform.localScale.x;
    }

    /// <summary>
    /// The collision impulse becomes a velocity change by dividing by mass; an impulse of 4 on a
    /// mass of 2 adds 2 units per second.
    /// </summary>
    public void ApplyCollisionImpulses( BubbleThreadData data )
    {
        // First apply the impulse from collisions.
        m_Body.AddForce(data.m_RequiredImpulse / data.m_Mass, ForceMode.VelocityChange);

        // Then do another update to bring positions and velocities up to date.
        data.m_CachedVelocity = m_Body.velocity;
        PostPhysicsUpdate(data);

        // Then pretend the velocity has already been updated.
        data.m_CalculatedVelocityChange = VectorUtils.zero3;
        // Ownership is cleared in data only after PostPhysicsUpdate has copied it, so the bubble
        // keeps this step's ownership while the snapshot starts unowned.
        data.m_Owned = false;
    }

    public void PostPhysicsUpdate( BubbleThreadData data )
    {
        // Apply the new velocity.
        m_Owned = data.m_Owned;
        m_Body.AddForce(data.m_CalculatedVelocityChange, ForceMode.VelocityChange);
    }

    /// <summary>
    /// Returns a vector pointing from b1 to b2 whose length is the larger of the two force
    /// constants over the squared distance; with constant 1 and distance 2 the length is 0.25.
    /// </summary>
    public static Vector3 Force( Bubble b1, Bubble b2 )
    {
		Vector3 delta = b2.transform.position - b1.transform.position;
		float distance = delta.magnitude;
		float combinedForceConstant = (b1.m_ForceConstant+b2.m_ForceConstant)/2;
        combinedForceConstant = Mathf.Max(b1.m_ForceConstant, b2.m_ForceConstant);
		return delta * combinedForceConstant / (distance * distance * distance);
    }

	public float Volume()
	{
        return m_Volume;
	}

	public float GetMass()
	{
		return m_Mass;
	}
	
	public void AddVelocity( Vector3 vel )
	{
        if (m_Body == null)
        {
            m_Body = GetComponent<Rigidbody>();
        }
		m_Body.velocity += vel;
	}

    /// <summary>
    /// A zero or negative delay kills at once; otherwise any pending delayed kill is replaced, so
    /// only the latest delay counts.
    /// </summary>
    public void KillIn(float time)
    {
        if (time <= 0.0f) {
            KillNow();
        }
        else
        {
            if (m_KillCoRoutine != null)
            {
                StopCoroutine(m_KillCoRoutine);
            }
            m_KillCoRoutine = StartCoroutine(KillDelayed(time));

        }
    }

    IEnumerator KillDelayed( float delay )
    {
        yield return YieldUtils.Seconds(delay);
        KillNow();
    }

    /// <summary>
    /// Hands the object back to ObjectPoolManager rather than destroying it.
    /// </summary>
    public void KillNow()
    {
        ObjectPoolManager.Push(gameObject);
    }
}
