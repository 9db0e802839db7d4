/*
 * Destroys bubbles that enter its trigger and counts them, in its own BubblesDestroyed when
 * isForLaundry is set and in the shared BubblesInScene counter when useForCounter is set.
 */
using Discord;
using UnityEngine;

public class BubbleCounter : MonoBehaviour
{

    public int              BubblesDestroyed;
    public bool             isForLaundry;
    public bool             useForCounter = true;
    public  GameObject      m_BubblesInSceneObject;
    public BubblesInScene   m_BubblesInScene;

    // Use this for initialization
    void Start()
    {
        if (useForCounter)
        {
            // Needed only when useForCounter is set; the object must then carry BubblesInScene.
            m_BubblesInScene = m_BubblesInSceneObject.GetComponent<BubblesInScene>();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {

        Bubble  bubble = other.GetComponent<Bubble>();

        // Both branches can run for the same bubble, calling KillIn twice and counting it in both
        // counters.
        if (isForLaundry && bubble != null)
        {
            bubble.KillIn(0);
            BubblesDestroyed++;
        }

        if (useForCounter && bubble != null)
        {
            bubble.KillIn(0);
            m_BubblesInScene.BubblesDestroyed++;
        }
    }
}
