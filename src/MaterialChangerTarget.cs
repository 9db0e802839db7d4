/*
 * Holds a serialized list of target GameObjects and has no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0168
#pragma warning disable 0219 

public class MaterialChangerTarget : MonoBehaviour
{
	public List<GameObject> m_Targets = new List<GameObject>();
}
