/*
 * Eases this object's local scale toward a random target on the enabled axes and picks a new
 * target between minScale and maxScale once per second. Start fixes the easing fraction, schedules
 * ChangeScale and sets up the child colliders; Update then moves the scale a fixed share of the
 * way to newScale each frame.
 */
using UnityEngine;
using Discord;

public class RandomScaler : MonoBehaviour
{

    /// <summary>
    /// Shared target for every enabled axis; it holds its default 0 until the first ChangeScale
    /// call one second after Start, so enabled axes ease toward 0 until then.
    /// </summary>
    float newScale;
    /// <summary>
    /// Lerp fraction taken once from the first frame's Time.deltaTime and never updated, so each
    /// later frame closes the same share of the gap whatever its frame time.
    /// </summary>
    float ratio;
    public bool scaleX = true;
    public bool scaleY = true;
    public bool scaleZ = true;
    public float minScale = 0.8f;
    public float maxScale = 1.6f;

    void Start()
    {
        ratio = Time.deltaTime;
        InvokeRepeating("ChangeScale", 1f, 1f);

        var parts = GetComponentsInChildren<Collider>();
        foreach (Collider part in parts) {
            // Each collider's object gets a Rigidbody set kinematic with gravity off, so physics
            // forces do not move the colliders while the scale changes.
            var rb = ExtendedMonoBehaviour.CheckForOrAddComponent<Rigidbody>(part.gameObject, true);
            rb.useGravity = false;
            rb.isKinematic = true;
        }
    }

    void Update()
    {
        // The seven conditions cover every combination with at least one axis on, so at most one
        // branch runs per frame; with all three off the scale never changes.
        if(scaleX && scaleY && scaleZ) // if all scale
        {
            // Example: localScale.x 1.0, newScale 1.4 and ratio 0.02 give x = 1.008; each axis
            // eases from its own value, so unequal axes converge on the same newScale.
            float x = Mathf.Lerp(transform.localScale.x, newScale, ratio);
            float y = Mathf.Lerp(transform.localScale.y, newScale, ratio);
            float z = Mathf.Lerp(transform.localScale.z, newScale, ratio);
            transform.localScale = new Vector3(x,y,z);
        }

        if (scaleX && !scaleY && !scaleZ) // if only x scale
        {
            float x = Mathf.Lerp(transform.localScale.x, newScale, ratio);
            transform.localScale = new Vector3(x, transform.localScale.y, transform.localScale.z);
        }

        if (!scaleX && scaleY && !scaleZ) // if only y scale
        {
            float y = Mathf.Lerp(transform.localScale.y, newScale, ratio);
            transform.localScale = new Vector3(transform.localScale.x, y, transform.localScale.z);
        }

        if (!scaleX && !scaleY && scaleZ) // if only z scale
        {
            float z = Mathf.Lerp(transform.localScale.z, newScale, ratio);
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, z);
        }

        if (scaleX && scaleY && !scaleZ) // if all scale but Z
        {
            float x = Mathf.Lerp(transform.localScale.x, newScale, ratio);
            float y = Mathf.Lerp(transform.localScale.y, newScale, ratio);
            transform.localScale = new Vector3(x, y, transform.localScale.z);
        }

        if (scaleX && !scaleY && scaleZ) // if all scale but Y
        {
            float x = Mathf.Lerp(transform.localScale.x, newScale, ratio);
            float z = Mathf.Lerp(transform.localScale.z, newScale, ratio);
            transform.localScale = new Vector3(x, transform.localScale.y, z);
        }

        if (!scaleX && scaleY && scaleZ) // if all scale but X
        {
            float y = Mathf.Lerp(transform.localScale.y, newScale, ratio);
            float z = Mathf.Lerp(transform.localScale.z, newScale, ratio);
            transform.localScale = new Vector3(transform.localScale.x, y, z);
        }
    }

    void ChangeScale()
    {
        newScale = Random.Range(minScale, maxScale);
    }
}
