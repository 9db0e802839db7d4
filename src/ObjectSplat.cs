/*
 * Flies an object ballistically after enable and sticks it to the first Terrain or Sand surface it
 * hits. On the first enable after boot, OnEnable builds the layer mask, turns off every child
 * collider and starts DoFlight. Each frame, DoFlight adds gravity to m_Velocity and linecasts the
 * step. On a head-on hit after the first 0.25 s, it parents the object to the surface, compensates
 * scale so the world size is kept, signals landing and swaps materials. Flight ends on landing or
 * after 10 s. Colliders stay off until OnDisable turns them back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class ObjectSplat : ExtendedMonoBehaviour
{
    [HideInInspector]
    public Vector3  m_Velocity;
    [HideInInspector]
    public Material m_MaterialChange;

    private Gravity m_Gravity;
    private int     m_LayerMask;
    private int     m_AudioLayer;

    private bool    m_fired;

    GameEvent       m_SplatLanded = new GameEvent();

    /// <summary>
    /// Replaces the material on every child renderer. It does nothing when no material was handed
    /// over.
    /// </summary>
    void ApplyMaterialChange()
    {
        if (m_MaterialChange)
        {
            Renderer[] rends = GetComponentsInChildren<Renderer>();

            int count = rends.Length;

            for (int j = 0; j < count; j++)
            {
                rends[j].material = m_MaterialChange;
            }
        }
    }

    void OnEnable()
    {
        if (!m_fired && BootLoader.Booted)
        {
            // Each layer adds one bit to the mask. For example, if Terrain were layer 8 its bit
            // would be 1 << 8 = 256.
            m_AudioLayer = LayerMask.NameToLayer("AudioCollision");
            m_LayerMask = 0;
            m_LayerMask = m_LayerMask|(1 << LayerMask.NameToLayer("Terrain"));
            m_LayerMask = m_LayerMask|(1 << LayerMask.NameToLayer("Sand"));

            m_Gravity = new Gravity(transform);

            Collider[] cols = GetComponentsInChildren<Collider>();
            int count = cols.Length;
            for (int i = 0; i < count; i++)
            {
                cols[i].enabled = false;
            }

            StartCoroutine(DoFlight());
        }
    }

    void OnDisable()
    {
        Collider[] cols = GetComponentsInChildren<Collider>();
        int count = cols.Length;
        for (int i = 0; i < count; i++)
        {
            cols[i].enabled = true;
        }
    }

    /// <summary>
    /// Every axis must lie strictly between 0.1 and 100. This keeps the scale-compensation
    /// divisions in DoFlight away from tiny or huge divisors.
    /// </summary>
    bool SensibleScaleCheck(Vector3 scale)
    {
        return scale.x > 0.1f && scale.x < 100.0f &&
               scale.y > 0.1f && scale.y < 100.0f &&
               scale.z > 0.1f && scale.z < 100.0f;
    }

    IEnumerator DoFlight()
    {
        // The blocker stays enabled for the whole flight and is disabled once the loop ends,
        // whether the object landed or timed out.
        LODResponder_Blocker blocker = CheckForOrAddComponent<LODResponder_Blocker>(gameObject, true);

        float timeSum = 0.0f;
        bool flying = true;

        Vector3 oldLossy = transform.lossyScale;
        
        while (flying && timeSum < 10.0f)
        {
            float fDeltaTime = Time.deltaTime;
            
            // Velocity is updated before it moves the position, so each step already includes this
            // frame's gravity.
            m_Velocity = m_Velocity + (m_Gravity.Value * fDeltaTime);
            
            Vector3 newPos = transform.position + m_Velocity * fDeltaTime;

            RaycastHit hitInfo;
            bool hitSomething = false;

            // Casts along this frame's step against only the Terrain and Sand mask, ignoring
            // trigger colliders.
            if (Physics.Linecast(transform.position, newPos, out hitInfo, m_LayerMask, QueryTriggerInteraction.Ignore))
            {
                Vector3 vLine = newPos - transform.position;
                // A negative dot product means the step runs into the surface's front face. Hits
                // where the motion points along or away from the normal are ignored.
                if (Vector3.Dot(hitInfo.normal, vLine) < 0)
                {
                    hitSomething = true;
                }
            }

            // Hits during the first quarter second are ignored, so the object keeps flying through
            // surfaces it meets right after launch.
            if (hitSomething && timeSum > 0.25f)
            {
                // A hit on a rigidbody attaches to the rigidbody's object rather than the
                // collider's. It is rejected for the audio layer, a Player tag, a Bubble component
                // or an out-of-range scale. A rejected hit lets flight continue, and the position
                // is not snapped to the hit point.
                if (hitInfo.rigidbody != null)
                {
                    bool useAsAttachSurface = true;

                    GameObject hitObject = hitInfo.rigidbody.gameObject;

                    Transform hitTransform = hitObject.transform;
                    Vector3 hitLossy = hitTransform.lossyScale;

                    useAsAttachSurface &= ( hitObject.layer != m_AudioLayer );
                    useAsAttachSurface &= ( hitObject.CompareTag("Player")   == false );
                    useAsAttachSurface &= ( hitObject.GetComponent<Bubble>() == null );
                    useAsAttachSurface &= SensibleScaleCheck(hitLossy);

                    if (useAsAttachSurface)
                    {
                        transform.SetParent(hitTransform, true);

                        // Divides the pre-flight world scale by the parent's world scale. For
                        // example, old (1,1,1) under a parent of (2,2,2) gives a local scale of
                        // (0.5,0.5,0.5), so the world size stays the same.
                        Vector3 adjustLossy = new Vector3(oldLossy.x / hitLossy.x, oldLossy.y / hitLossy.y, oldLossy.z / hitLossy.z);
                        transform.localScale = adjustLossy;

                        flying = false;

                        m_SplatLanded.Signal();

                        ApplyMaterialChange();
                    }
                }
                else
                {
                    Transform hitTransform = hitInfo.transform;
                    transform.SetParent(hitTransform, true);
                    // Moves to the hit point and then back along the negative normal by a random 0
                    // to 0.075 units, slightly into the surface. Parenting and snapping happen
                    // before the scale check, so an out-of-range scale leaves the object parented
                    // but still flying.
                    transform.position = hitInfo.point - (hitInfo.normal * 0.075f * Random.value);

                    Vector3 hitLossy = hitTransform.lossyScale;

                    if (SensibleScaleCheck(hitLossy))
                    {
                        Vector3 adjustLossy = new Vector3(oldLossy.x / hitLossy.x, oldLossy.y / hitLossy.y, oldLossy.z / hitLossy.z);
                        transform.localScale = adjustLossy;

                        flying = false;

                        m_SplatLanded.Signal();

                        ApplyMaterialChange();
                    }
                }
            }

            // The position only advances while flying, so a landing frame keeps the snapped or
            // current position instead of newPos.
            if (flying)
            {
                transform.position = newPos;
            }

            timeSum += Time.deltaTime;

            yield return null;
        }

        blocker.enabled = false;
        
        // Set only when the flight ends, whether it landed or timed out.
        m_fired = true;
    }
}
