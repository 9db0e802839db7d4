/*
 * s_CountedBubbles follows how many instances are currently enabled across the scene, because each
 * enable adds one and each disable removes one.
 */
using UnityEngine;

public class BubbleDataCounter : MonoBehaviour
{
    public static int s_CountedBubbles = 0;

    void OnEnable()
    {
        s_CountedBubbles++;
    }

    void OnDisable()
    {
        s_CountedBubbles--;
    }
}
