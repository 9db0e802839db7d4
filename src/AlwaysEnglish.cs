/*
 * Empty marker component; FontLocaliser keeps English fonts when it shares this GameObject.
 */
using UnityEngine;

public class AlwaysEnglish : MonoBehaviour {
}
