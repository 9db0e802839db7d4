/*
 * When a collider carrying a Bubble enters this trigger, the bubble is killed at once, an
 * OnBubbleSink message goes out and an event fires.
 */
using Discord;
using UnityEngine;


public class BubbleSink : ExtendedMonoBehaviour
{
    GameEvent m_PoppedBubble = new GameEvent();

    void OnTriggerEnter(Collider other)
    {
        Bubble bubble = other.GetComponent<Bubble>();

        if (bubble != null)
        {
            bubble.KillIn(0);
            SendMessage("OnBubbleSink", SendMessageOptions.DontRequireReceiver);

            m_PoppedBubble.Signal();
        }
    }
}
