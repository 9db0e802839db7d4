/*
 * Runs a mine as a per-frame countdown held in m_ExplodeCounter. A trigger entry or a Bubble
 * collision arms it; Update then counts down, flashing between two materials, calls Explode when
 * the count reaches the animation length, and then swells the mine until zero. At zero, a mine
 * carrying a Bubble is killed; any other mine shrinks, jumps to a random nearby spot and re-arms
 * 600 frames later. Explode calls BubbleManager.Explode and can release the player's bubbles or
 * slow the player, with static state shared by every mine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;
public class Mine : MonoBehaviour
{
    public float m_ExplosionStrength = 10.0f;
    /// <summary>
    /// -1 means idle and armable, positive values count frames down to zero, and values below -1
    /// count up toward -1 while the relocated mine stays hidden.
    /// </summary>
    int m_ExplodeCounter = -1;
    int m_ExplodeAnimLength = 10;
    public int m_Delay;
    public Material[] m_ExplodeMaterials = new Material[2];
    public GameObject m_Player;
    BallRelease m_BallRelease;
    static float ResetAcceleration;
    public float StunnedAccelleration;
    static int s_StunCount;
    bool m_Stunning;

    public bool StunOnHit;
    public bool DropBubblesOnHit;

    void Awake()
    {
        m_Player = GameObject.FindWithTag("Player");    
        m_BallRelease = m_Player.GetComponent<BallRelease>();
    }
    void Update()
    {
        if (m_ExplodeCounter == 0)
        {
            var bubble = GetComponent<Bubble>();
            if (bubble != null)
            {
                bubble.KillIn(0);
            }
            else
            {
                // Starts the hidden period: 599 frames of incrementing bring -600 back to -1.
                m_ExplodeCounter = -600;
                transform.localScale = new Vector3(.001f, .001f, .001f);
                Vector3 dir = VectorUtils.zero3;
                // Picks a horizontal offset between 4 and 10 long: the unit vector with y zeroed
                // is at most 1 long, it is scaled by a random 0 to 10, and the pick is retried
                // while shorter than 4.
                do
                {
                    dir = UnityEngine.Random.onUnitSphere;
                    dir[1] = 0;
                    dir *= UnityEngine.Random.value * 10;
                } while (dir.magnitude < 4);
                transform.position += dir;
            }
        }
        else if (m_ExplodeCounter > 0)
        {
            if (m_ExplodeCounter == m_ExplodeAnimLength)
            {
                Explode();
            }

            if (m_ExplodeCounter < m_ExplodeAnimLength)
            {
                transform.localScale *= 1.2f;
            }
            else
            {
                // Blinking speeds up near the explosion frame: with the default length 10, counter
                // 25 divides by 7 giving 3 % 2 = 1, while counter 14 divides by 3 giving 4 % 2 =
                // 0.
                int index = (m_ExplodeCounter / ((m_ExplodeCounter - m_ExplodeAnimLength) > 10 ? 7 : 3)) % 2;
                if(m_ExplodeMaterials.Length == 2)
                {
                    Material m = m_ExplodeMaterials[index];
                    MeshRenderer r = GetComponent<MeshRenderer>();
                    if(r != null && m != null)
                    {
                        r.material = m;
                    }
                }
            }

            m_ExplodeCounter--;
        }
        else if (m_ExplodeCounter < -1)
        {

            m_ExplodeCounter++;
            if (m_ExplodeCounter == -1)
            {
                // Restores full size and re-enables the collider that Explode turned off, so
                // contact can arm the mine again.
                transform.localScale = new Vector3(1, 1, 1);
                GetComponent<Collider>().enabled = true;
            }
        }
    }
    void OnTriggerEnter()
    {
        if (m_ExplodeCounter < 0)
        {
            TriggerExplode();
        }
    }
    void TriggerExplode()
    {
        // For example, a delay of 5 sets 15: frames 15 to 11 blink, Explode runs at 10, and growth
        // covers counts 9 down to 1.
        m_ExplodeCounter = m_ExplodeAnimLength + m_Delay;
    }
    void Explode()
    { 
        BubbleManager.Explode(transform.position, m_ExplosionStrength);
        GetComponent<Collider>().enabled = false;

        if(DropBubblesOnHit == true)
        {
            m_BallRelease.KeepParented = false;
            m_BallRelease.Release();
            // The coroutine belongs to the player's BallRelease, so its timer follows that
            // component rather than this mine.
            m_BallRelease.StartCoroutine(Stunned(3f));
        }
        if(StunOnHit == true)
        {
            // The player's acceleration is saved here when no stun is active and restored by
            // Stunned once the last active stun has run its 3 seconds.
            if (s_StunCount == 0)
            {
                // ResetAcceleration and s_StunCount are static, so they are shared by every mine.
                ResetAcceleration = m_Player.GetComponent<ControllerBehaviour>().m_MaxAcceleration;
            }
            s_StunCount++;
            m_Stunning = true;
            m_Player.GetComponent<ControllerBehaviour>().m_MaxAcceleration = StunnedAccelleration;
            m_Player.GetComponent<ControllerBehaviour>().StartCoroutine(Stunned(3f));
        }
    }
    void OnCollisionEnter(Collision collision)
    {
        Bubble b = collision.collider.GetComponent<Bubble>();
        if (b != null && m_ExplodeCounter < 0)
        {
            TriggerExplode();
        }
    }

    IEnumerator Stunned(float waitTime)
    {
        yield return YieldUtils.Seconds(waitTime);
        if (DropBubblesOnHit == true)
        {
            m_BallRelease.Attract();
            m_BallRelease.KeepParented = true;
        }
        // With both flags set, two Stunned coroutines run; m_Stunning lets only the first to
        // finish decrement the shared count, and acceleration comes back only when no mine's stun
        // remains.
        if (StunOnHit == true && m_Stunning)
        {
            m_Stunning = false;
            s_StunCount--;
            if (s_StunCount == 0)
            {
                m_Player.GetComponent<ControllerBehaviour>().m_MaxAcceleration = ResetAcceleration;
            }
        }
    }
}
