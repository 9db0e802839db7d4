/*
 * Scatters small mesh objects on surfaces around this object, then plays them as an expanding
 * ripple when a trigger is entered. As the ripple front passes an object, it hops along its
 * surface normal, then hides and lands a step further out, up to m_StepCount times. PreparePoints
 * builds the pool one object per frame and sets m_ReadyToTrigger only when it finishes.
 * DoBlobjectEffect runs the ripple and then calls PreparePoints again. OnTriggerEnter starts the
 * effect only when the pool is ready and no ripple is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

/// <summary>
/// State for one object. m_DistanceSum is the front distance at which its next hop starts, m_Origin
/// and m_Normal describe the surface it rests on, m_Valid is false once no surface is found, and
/// m_Steps counts completed hops.
/// </summary>
public class Blobject
{
    public Transform    m_Object;
    public float        m_DistanceSum;
    public Vector3      m_Origin;
    public Vector3      m_Normal;
    public bool         m_Valid;
    public int          m_Steps;
}

public class BlobjectRipple : ExtendedMonoBehaviour
{
    public  Mesh        m_Mesh;
    public  Material    m_Material;
    /// <summary>
    /// A minimum pool size: every existing child is used even when there are more than this.
    /// </summary>
    public  int         m_Count                     = 50;
    public  int         m_StepCount                 = 10;
    public  float       m_ObjectScale               = 0.5f;
    public  float       m_MaxStepDistance           = 0.5f;
    /// <summary>
    /// Must be set in the inspector; with the default empty mask no raycast hits, so every object
    /// stays invalid.
    /// </summary>
    public  LayerMask   m_TestMask                  = new LayerMask();
    public  float       m_RippleSpeed               = 3.0f;
    public  float       m_RippleWidth               = 2.0f;
    /// <summary>
    /// Sampled from 0 when the front reaches an object to 1 when the back edge passes it.
    /// </summary>
    public  AnimationCurve  m_HopHeight             = new AnimationCurve();
            bool        m_ReadyToTrigger            = false;
            bool        m_Triggered;
            List<Blobject>  m_Blobjects;
            GameEvent   m_RippleStart       = new GameEvent();
            GameEvent   m_RippleObjectAnimStart=new GameEvent();

	void Start ()
    {
        StartCoroutine(PreparePoints());
    }

    /// <summary>
    /// Each run rebuilds the list from every current child, including objects created by earlier
    /// runs, so the pool grows only when there are still fewer children than m_Count.
    /// </summary>
    IEnumerator PreparePoints()
    {
        m_ReadyToTrigger = false;
        m_Blobjects = new List<Blobject>();

        int lim = transform.childCount;

        for (int i = 0; i < lim; ++i)
        {
            Transform trans = transform.GetChild(i);
            Blobject blob = new Blobject();
            // The offset's length is the first hop distance, so objects scattered nearer the
            // centre hop first.
            Vector3 offset = Random.insideUnitSphere * m_MaxStepDistance;

            blob.m_Object = trans;
            blob.m_Valid = false;
            blob.m_DistanceSum = offset.magnitude;
            blob.m_Steps = 0;

            trans.gameObject.SetActive(false);
            // The offset is flattened to the horizontal plane, and the ray starts 1 unit above
            // that point and reaches down 3 units.
            Vector3 pos = VectorUtils.ProjectOntoPlane(offset, VectorUtils.up3) + transform.position;

            RaycastHit info;
            if (Physics.Raycast(pos + VectorUtils.up3, VectorUtils.down3, out info, 3.0f, m_TestMask,
                                QueryTriggerInteraction.Ignore))
            {
                blob.m_Origin = info.point;
                blob.m_Normal = info.normal;
                trans.localScale = new Vector3(m_ObjectScale, m_ObjectScale, m_ObjectScale);
                trans.position = info.point;

                // Each object faces along its offset direction laid onto the surface, with its up
                // axis along the surface normal.
                trans.rotation = Quaternion.LookRotation(
                                    VectorUtils.ProjectOntoPlane(offset.normalized, info.normal).normalized,
                                    info.normal);

                blob.m_Valid = true;
            }

            m_Blobjects.Add(blob);
            // Yielding here handles one object per frame, and triggers are ignored until the whole
            // pool is done.
            yield return null;
        }

        // New objects are created only to bring the pool up to m_Count; their m_Steps starts at 0
        // from the new Blobject.
        while (m_Blobjects.Count < m_Count)
        {
            GameObject  obj = new GameObject();
            Transform   trans = obj.transform;

            trans.SetParent(transform);
            MeshRenderer    mr = obj.AddComponent<MeshRenderer>();
            MeshFilter      mf = obj.AddComponent<MeshFilter>();
            Vector3         offset = Random.insideUnitSphere * m_MaxStepDistance;

            mf.sharedMesh = m_Mesh;
            mr.sharedMaterial = m_Material;

            Blobject blob = new Blobject();
            blob.m_Object = trans;
            blob.m_Valid = false;
            blob.m_DistanceSum = offset.magnitude;

            trans.gameObject.SetActive(false);
            Vector3 pos = VectorUtils.ProjectOntoPlane(offset, VectorUtils.up3) + transform.position;

            RaycastHit info;
            if (Physics.Raycast(pos + VectorUtils.up3, VectorUtils.down3, out info, 3.0f, m_TestMask,
                                QueryTriggerInteraction.Ignore))
            {
                trans.position = info.point;

                trans.rotation = Quaternion.LookRotation(
                    VectorUtils.ProjectOntoPlane(offset.normalized, info.normal).normalized, 
                    info.normal);
                trans.localScale = new Vector3(m_ObjectScale, m_ObjectScale, m_ObjectScale);

                blob.m_Origin = info.point;
                blob.m_Normal = info.normal;
                blob.m_Valid = true;
            }

            m_Blobjects.Add(blob);
            yield return null;
        }

	    m_ReadyToTrigger = true;
	}

    IEnumerator DoBlobjectEffect()
    {
        // Cleared here and set again only at the end of the following PreparePoints, so the
        // trigger is blocked for the whole effect and the rebuild.
        m_ReadyToTrigger = false;
        m_Triggered = true;

        m_RippleStart.Signal();

        bool cont = true;
        float   currRipplePos = 0;

        while (cont)
        {
            // An object whose start distance is below backEdge has finished its hop, because the
            // front has moved a full ripple width past it.
            float   backEdge = currRipplePos - m_RippleWidth;
            int     lim = m_Blobjects.Count;

            for (int i = 0; i < lim; ++i)
            {
                Blobject blob = m_Blobjects[i];
                // Only valid objects with hops left that the front has already reached are
                // updated.
                if (blob.m_Valid && blob.m_Steps < m_StepCount && blob.m_DistanceSum < currRipplePos)
                {
                    if (blob.m_DistanceSum < backEdge)
                    {
                        blob.m_Object.gameObject.SetActive(false);

                        // The step direction points from the centre through the current resting
                        // point and is jittered by up to 0.25; once flattened onto the surface,
                        // the step is at most 1 unit long.
                        Vector3 offsetDir = (blob.m_Origin - transform.position).normalized;
                        Vector3 jitteredDir = (Random.insideUnitSphere * 0.25f + offsetDir).normalized;
                        Vector3 newOriginEstimate = VectorUtils.ProjectOntoPlane(jitteredDir, blob.m_Normal) + blob.m_Origin;

                        RaycastHit info;
                        // Casts back toward the surface from 1 unit out along the normal to find
                        // where the object lands.
                        if (Physics.Raycast(newOriginEstimate + blob.m_Normal, -blob.m_Normal, out info, 3.0f, m_TestMask,
                                            QueryTriggerInteraction.Ignore))
                        {
                            blob.m_Object.position = info.point;
                            blob.m_Object.rotation = Quaternion.LookRotation(
                                VectorUtils.ProjectOntoPlane(offsetDir, info.normal).normalized,
                                info.normal);

                            // The next hop starts once the front has moved this step's length
                            // further; for example, front 3 and step 0.8 give a hop from 3.8 until
                            // the back edge passes at 5.8 with width 2.
                            blob.m_DistanceSum = currRipplePos + (blob.m_Origin - info.point).magnitude;
                            blob.m_Origin = info.point;
                            blob.m_Normal = info.normal;
                            blob.m_Steps++;
                        }
                        else
                        {
                            // An object with no surface under it stays hidden and is skipped until
                            // PreparePoints rebuilds the pool.
                            blob.m_Valid = false;
                        }
                    }
                    else
                    {
                        // For example, front 2.5, start distance 1.5 and width 2 give 0.5, the
                        // middle of the hop curve.
                        float   normPos = (currRipplePos - blob.m_DistanceSum) / m_RippleWidth;
                        float   height = m_HopHeight.Evaluate(normPos);
                        Vector3 pos = blob.m_Origin + blob.m_Normal * height;

                        // Shows the object and signals only on the first frame of each hop.
                        if (blob.m_Object.gameObject.activeInHierarchy == false)
                        {
                            m_RippleObjectAnimStart.Signal();
                            blob.m_Object.gameObject.SetActive(true);
                        }

                        blob.m_Object.position = pos;
                    }
                }
            }

            currRipplePos += Time.deltaTime * m_RippleSpeed;

            // The effect ends once the front passes the largest total step distance, for example
            // 0.5 × 10 = 5 units.
            if (currRipplePos > m_MaxStepDistance * m_StepCount)
            {
                cont = false;
            }

            yield return null;
        }

        m_Triggered = false;

        // Objects still showing mid-hop stay visible until this rebuild hides them one per frame.
        yield return StartCoroutine(PreparePoints());
    }

    /// <summary>
    /// Any trigger entry counts, because no collider is checked.
    /// </summary>
    void OnTriggerEnter()
    {
        if (m_ReadyToTrigger && !m_Triggered)
        {
            StartCoroutine(DoBlobjectEffect());
        }
    }
}
