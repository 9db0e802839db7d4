/*
 * Holds an object reference and two timing values; its Start and Update are empty.
 */
using UnityEngine;

public class WindOperator : MonoBehaviour
{
	public GameObject m_Object = null;
	public float m_WaitTime = 0;
	public float m_Offset = 0;

	void Start()
	{

	}

	void Update()
	{

	}
}
