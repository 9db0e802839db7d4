/*
 * Runs a four-state cycle for one spawned prefab: Hidden, then Spawning while HandleSpawning
 * creates the object and raises it from local y -1.5 to 0, then Active, then Hiding while
 * HandleHiding sinks and destroys it, then Hidden again. RequestRespawn starts a cycle only from
 * Hidden. RequestHide acts from Active, or from Spawning by first waiting for Active. The spawned
 * object's colliders stay off while it moves and come back on in the frame Active is set. m_State
 * is the only gate, and each coroutine sets it on entry so repeat requests are refused.
 */
using UnityEngine;
using System.Collections;

#pragma warning disable 0168
#pragma warning disable 0219 

public class CoinMinionRespawner : Discord.ExtendedMonoBehaviour
{
    public GameObject m_Prefab;
    
    public enum RespawnState : int
    {
        Spawning,
        Active,
        Hiding,
        Hidden,
    }
    
    public RespawnState CurrentState    { get { return m_State; } }
    
    private GameObject m_SpawnedObject;
    private RespawnState m_State = RespawnState.Hidden;
    
    Discord.GameEvent m_StartedRespawn = new Discord.GameEvent();
    
    /// <summary>
    /// If the object was deactivated mid-transition, its coroutine was stopped and the cycle would
    /// never finish, so this drops the half-shown object and returns to Hidden; the RequestRespawn
    /// below is then accepted.
    /// </summary>
    void OnEnable()
    {
        if(m_State == RespawnState.Spawning || m_State == RespawnState.Hiding)
        {
            if(m_SpawnedObject != null)
                Destroy(m_SpawnedObject);
            m_SpawnedObject = null;
            m_State = RespawnState.Hidden;
        }
        
        if(Discord.BootLoader.Booted)
            RequestRespawn();
    }
    
    /// <summary>
    /// Returns whether a spawn was started; false means a cycle is already under way.
    /// </summary>
    public bool RequestRespawn()
    {
        if(m_State == RespawnState.Hidden)
        {
            StartCoroutine(HandleSpawning());
            return true;
        }
        return false;
    }
    
    public bool CanRespawn()
    {
        return m_State == RespawnState.Hidden;
    }
    
    public void RequestHide()
    {
        if(m_State == RespawnState.Active)
            StartCoroutine(HandleHiding());
        else if(m_State == RespawnState.Spawning)
            StartCoroutine(HandleDelayedHiding());
    }
    
    /// <summary>
    /// Polls once a frame until HandleSpawning reaches Active, then re-enters RequestHide, which
    /// now takes the Active branch.
    /// </summary>
    IEnumerator HandleDelayedHiding()
    {
        while(m_State != RespawnState.Active)
            yield return null;
        
        RequestHide();
    }
    
    IEnumerator HandleSpawning()
    {
        // A random wait of up to 1 second spreads out respawns. The state is Spawning during it,
        // so a second RequestRespawn in that second is refused.
        m_State = RespawnState.Spawning;
        
        yield return Discord.YieldUtils.Seconds(Random.value);

        float time = 0;
        
        GameObject obj = Discord.InstantiateExtensions.Instantiate(transform, m_Prefab, new Vector3(), new Quaternion());
        // This is the bottom of the rise; the loop below moves the object up to local y 0.
        obj.transform.localPosition = new Vector3(0, -1.5f, 0f);
        obj.transform.localScale = Discord.VectorUtils.one3;
        obj.transform.localRotation = Quaternion.identity;
        
        m_SpawnedObject = obj;
        
        // Turn off colliders during rising
        Collider[] cols = obj.GetComponentsInChildren<Collider>();
        int lim = cols.Length;
        for(int i = 0; i < lim; i++)
            cols[i].enabled = false;
        
        // Signalled once the object exists with its colliders off, before it starts rising.
        m_StartedRespawn.Signal();
        
        while(time <= 0.5f)
        {
            float ratio = time / 0.5f;
            
            // An exponent below 1 eases out: at an eighth of the time (0.0625 s) ratio 0.125
            // becomes about 0.5, so the object is already half way up, at y -0.75.
            ratio = Mathf.Pow(ratio, 0.33f);
            
            float offset = -1.5f * (1.0f - ratio);
            
            obj.transform.localPosition = new Vector3(0, offset, 0f);
            
            time += Time.deltaTime;
            
            yield return null;
        }
        
        // The loop stops on the first frame past 0.5 s, which can leave the object just short of
        // the top, so its final position is set exactly.
        m_SpawnedObject.transform.localPosition = Discord.VectorUtils.zero3;
        // The colliders stay off for one more frame after the snap.
        yield return null;
        
        // Re-enable colliders     
        for(int i = 0; i < lim; i++)
            cols[i].enabled = true;
        
        // Set only after the colliders are back on, which is the point HandleDelayedHiding waits
        // for.
        m_State = RespawnState.Active;
    }
    
    IEnumerator HandleHiding()
    {
        m_State = RespawnState.Hiding;
        
        float time = 0;
        
        // Relies on Active meaning HandleSpawning has stored the object.
        GameObject obj = m_SpawnedObject;
        
        Collider[] cols = obj.GetComponentsInChildren<Collider>();
        int lim = cols.Length;
        
        // Turn off colliders
        for(int i = 0; i < lim; i++)
            cols[i].enabled = false;
        
        while(time <= 0.25f)
        {
            float ratio = time / 0.25f;
            
            // Cubing eases in: at half the time (0.125 s) ratio 0.5 becomes 0.125, so the object
            // has sunk only 0.1875 units before it falls faster toward -1.5.
            ratio = Mathf.Pow(ratio, 3.0f);
            
            float offset = -1.5f * (ratio);
            
            obj.transform.localPosition = new Vector3(0, offset, 0f);
            
            time += Time.deltaTime;
            
            yield return null;
        }

        // One more frame at the bottom before the object is destroyed and the state returns to
        // Hidden.
        yield return null;
        
        Destroy(m_SpawnedObject);
        m_SpawnedObject = null;
        
        m_State = RespawnState.Hidden;
    }
    
    /// <summary>
    /// Draws a cube at this transform, sized by its world scale and coloured by state, so the cycle
    /// can be watched in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        switch(m_State)
        {
            case RespawnState.Spawning:
                {
                    Gizmos.color = Color.green;
                }
            break;
            case RespawnState.Active:
                {
                    Gizmos.color = Color.yellow;
                }
            break;
            case RespawnState.Hiding:
                {
                    Gizmos.color = Color.blue;
                }
            break;
            case RespawnState.Hidden:
                {
                    Gizmos.color = Color.red;
                }
            break;
        }
        Gizmos.DrawCube(transform.position, transform.lossyScale);
    }
}
