/*
 * On the first Update, finds the object tagged "Shape0" and takes its Launcher. From then on,
 * every frame steps the target size up (clamped to the min and max sizes), eases localScale toward
 * it and starts WaitAndShoot. WaitAndShoot enables the Force component after 2 seconds and
 * deactivates this object 4 seconds later.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class BubbleProjectileScaler : MonoBehaviour 
{
    public Launcher m_launcher;

    public GameObject m_BubbleManGun;

    public int startSize = 1;

    public int minSize = 1;

    public int maxSize = 3;

    public float speed = 0.1f;

    private bool foundBubbleMan = false;

    private Vector3 targetScale;

    private Vector3 baseScale;

    private int currScale;

	void Start () 
    {
        baseScale = transform.localScale;

        transform.localScale = baseScale * startSize;

        currScale = startSize;

        targetScale = baseScale * (float)startSize;
	}

    void Update()
    {
        if (!foundBubbleMan)
        {
            GameObject tempGO = GameObject.FindGameObjectWithTag("Shape0");

            m_launcher = tempGO.GetComponent<Launcher>();

            foundBubbleMan = true;

        }
        
        if (foundBubbleMan)
        {
            ChangeSize(true);

            // The blend factor is speed * Time.deltaTime, e.g. 0.1 * 0.016 ≈ 0.0016, so only that
            // small fraction of the remaining gap closes each frame.
            transform.localScale = Vector3.Lerp(transform.localScale, targetScale, speed * Time.deltaTime);

            StartCoroutine(WaitAndShoot(2.0f));
        }

    }

    public void ChangeSize(bool bigger)
    {
        if (bigger)
        {
            currScale++;
        }
        else
        {
            currScale--;
        }

        // With startSize 1 and maxSize 3, two calls reach 3 and later calls stay at 3, giving a
        // targetScale of baseScale * 3.
        currScale = Mathf.Clamp(currScale, minSize, maxSize);

        targetScale = baseScale * (float)currScale;
    }

    IEnumerator WaitAndShoot(float waitTime)
    {
        yield return YieldUtils.Seconds(waitTime);

        GetComponent<Force>().enabled = true;

        StartCoroutine(Death(4.0f));
    }

    IEnumerator Death(float waitTime)
    {
        yield return YieldUtils.Seconds(waitTime);

        this.gameObject.SetActive(false);
    }
}
