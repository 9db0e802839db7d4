using System.Collections.Generic;
using UnityEngine;
using Discord;

/// <summary>
/// Shared state of the camera rail the player is in. A rail trigger sets IsInTrigger and the rail
/// values; the rail is active while at least one camera holds a claim on it.
/// </summary>
public static class CameraRail
{
	public enum ConstraintType
	{
		Soft,
		HardFixed,
	}

	static HashSet<CameraMonoBehaviour> s_Claims = new HashSet<CameraMonoBehaviour>();

	public static bool IsInTrigger { get; set; }
	public static Vector3 CameraPosition { get; set; }
	public static float FramingPitch { get; set; }
	public static float PlayerDistance { get; set; }
	public static ConstraintType Constraint { get; set; }

	public static bool IsRailActive { get { return s_Claims.Count > 0; } }

	public static void Claim(CameraMonoBehaviour camera)
	{
		s_Claims.Add(camera);
	}

	public static void Release(CameraMonoBehaviour camera)
	{
		s_Claims.Remove(camera);
	}
}
