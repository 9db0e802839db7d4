/*
 * When the first owner claims it, the child transforms slide to a vertical offset of m_Offset over
 * m_ClaimAnimationTime and are then deactivated. When the last owner lets go, they are reactivated
 * and slide back to zero over m_UnclaimAnimationTime. A forced unclaim, or a zero animation time,
 * skips the slide and switches them at once. m_IsAntiSpawned records whether the hide has
 * finished, and m_DisableCoroutine holds the running hide so an unclaim can stop it.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class ClaimableObjectAntiSpawner : ClaimableObject
{
    bool m_IsAntiSpawned = false;
    Coroutine m_DisableCoroutine = null;

    public float m_Offset = -10.0f;

    public override bool Claim(GameObject claimer, bool permanent)
    {
        // Only the first owner hides the children; a later owner is recorded and told it holds it.
        bool first = !IsClaimed;
        // first must be read before base.Claim, because base.Claim adds the owner and makes
        // IsClaimed true.
        if(!base.Claim(claimer, permanent))
            return false;
        // When the children are already hidden, a new first claim records the owner without
        // starting the hide again.
        if(!first || m_IsAntiSpawned)
            return true;

        if(m_ClaimAnimationTime > 0.0f)
        {
            // The handle is kept so Unclaim can stop a hide that is still running.
            m_DisableCoroutine = StartCoroutine(HandleDisable());
        }
        else
        {
            foreach(Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            m_IsAntiSpawned = true;
        }

        return true;
    }

    System.Collections.IEnumerator HandleDisable()
    {
        float timeVal = 0.0f;
        while(timeVal < m_ClaimAnimationTime)
        {
            // Eased progress: with m_Offset -10, halfway through the time gives -5. Setting the
            // whole localPosition also zeroes each child's x and z.
            float offset = Mathf.SmoothStep(0.0f, m_Offset, timeVal / m_ClaimAnimationTime);
            foreach(Transform child in transform)
            {
                child.localPosition = new Vector3(0.0f, offset, 0.0f);
            }

            timeVal += Time.deltaTime;
            yield return null;
        }

        // The loop can end a little short of m_Offset, but the children are switched off here
        // anyway.
        foreach(Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        m_IsAntiSpawned = true;
    }

    public override bool Unclaim(GameObject claimer, bool force = false)
    {
        if(base.Unclaim(claimer, force))
        {
            // The children come back only once the last owner has let go.
            if(IsClaimed)
                return true;
            // Stops a pending hide, which would otherwise deactivate the children after they have
            // been shown again.
            if(m_DisableCoroutine != null)
                StopCoroutine(m_DisableCoroutine);
            if(force)
            {
                foreach(Transform child in transform)
                {
                    child.localPosition = VectorUtils.zero3;
                    child.gameObject.SetActive(true);

                    m_IsAntiSpawned = false;
                }
            }
            else
            {
                // The reveal coroutine's handle is not kept, unlike the hide's.
                if(m_UnclaimAnimationTime > 0.0f)
                {
                    StartCoroutine(HandleReEnable());
                }
                else
                {
                    foreach(Transform child in transform)
                    {
                        child.localPosition = VectorUtils.zero3;
                        child.gameObject.SetActive(true);

                        m_IsAntiSpawned = false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    System.Collections.IEnumerator HandleReEnable()
    {
        foreach(Transform child in transform)
        {
            // The children are turned on before sliding so that the motion can be seen.
            child.gameObject.SetActive(true);
        }

        float timeVal = 0.0f;
        while(timeVal < m_UnclaimAnimationTime)
        {
            float offset = Mathf.SmoothStep(m_Offset, 0.0f, timeVal / m_UnclaimAnimationTime);
            foreach(Transform child in transform)
            {
                child.localPosition = new Vector3(0.0f, offset, 0.0f);
            }

            timeVal += Time.deltaTime;
            yield return null;
        }

        foreach(Transform child in transform)
        {
            // Snaps to exactly zero, because the last eased step can stop short of 0.
            child.localPosition = VectorUtils.zero3;
        }

        m_IsAntiSpawned = false;
    }
}
