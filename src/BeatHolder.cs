/*
 * An empty component whose only member is a parameterless constructor.
 */
using UnityEngine;

public class BeatHolder : MonoBehaviour 
{
    public BeatHolder()
    {
        //NA
    }
}
