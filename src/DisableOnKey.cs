/*
 * Holds only an inspector-set key code and defines no behaviour.
 */
using UnityEngine;

public class DisableOnKey : MonoBehaviour
{
	public KeyCode m_KeyCode;
}
