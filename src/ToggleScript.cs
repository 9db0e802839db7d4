/*
 * Holds one public boolean state and has no behaviour of its own.
 */
using UnityEngine;

public class ToggleScript : MonoBehaviour {

	public bool m_State = false;
}
