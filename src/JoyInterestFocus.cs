/*
 * Marks an object a Joy may look at. Its multiplier scales distance in scoring, and a multiplier
 * of zero wins outright.
 */
using UnityEngine;

public class JoyInterestFocus : MonoBehaviour
{
	public float	m_ScoreMultiplier = 1.0f;
}
