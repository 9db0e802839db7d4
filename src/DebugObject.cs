/*
 * Destroys its own game object at start if the boot loader reports it has booted.
 */
using UnityEngine;
using Discord;

public class DebugObject : MonoBehaviour
{
    void Start()
    {
        if ( BootLoader.Booted )
        {
            Destroy(gameObject);
        }
    }
}
