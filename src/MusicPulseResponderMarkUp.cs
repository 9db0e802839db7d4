/*
 * Holds a single public name string and has no behaviour of its own.
 */
using UnityEngine;

public class MusicPulseResponderMarkUp : MonoBehaviour
{
    public string m_name;
}
