/*
 * Plain data with no methods: cached position and velocity, age, drag limits and coefficients,
 * gravity, mass, volume and radius for one bubble, plus separate drag and wind values for the
 * owned case and a buoyant drag pair.
 */
using UnityEngine;
using System;

using Discord;

using BubbleThreadID = System.IntPtr;

public class BubbleThreadData
{
	public Vector3 m_CachedVelocity;
	public Vector3 m_CachedPosition;
	public float m_Age;
	public int m_LastPulseID = -1;
	public Vector3 m_CalculatedVelocityChange;
	public Vector3 m_RequiredImpulse;

	/// <summary>
	/// Read together with m_DragCoeff; the owned and buoyant pairs below use the same units.
	/// </summary>
	public float m_DragMaxSpeed; //m/s
	public float m_DragCoeff; //(m/s)^2

    public Vector3 m_Gravity;

    public bool m_Owned;
    public float m_OwnedDragMaxSpeed; //m/s
    public float m_OwnedDragCoeff; //(m/s)^2
    public float m_OwnedWindStrength;

    public float m_BuoyantDragMaxSpeed; //m/s
    public float m_BuoyantDragCoeff; //(m/s)^2
	public float m_WindStrength;

	public float m_CurrentStrength;

	public float m_Mass;
	public float m_FixedDeltaTime;
	public float m_Volume;
	public float m_Radius;
	public int m_Genus;
	public float m_Attraction;
	public bool m_CloseToCamera;
	public float m_GraphicalRadius;


}
