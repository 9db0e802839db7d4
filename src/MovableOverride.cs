/*
 * Holds one inspector setting, Stationary or Movable, and has no behaviour of its own.
 */
using UnityEngine;
using Discord;

public class MovableOverride : MonoBehaviour {

	public enum Type
	{
		Stationary,
		Movable,
	}
	
	public Type m_MakeChildren;
	
}
