using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared state of the running cutscene's camera. A cutscene sets IsCutsceneActive, its pose and
/// then IsCutsceneEnded; once ended and released by every camera that claimed it, it goes inactive.
/// </summary>
public static class CutsceneCamera
{
	static HashSet<Object> s_Claims = new HashSet<Object>();

	public static bool IsCutsceneActive { get; set; }
	public static bool IsCutsceneEnded { get; set; }
	public static Vector3 CameraPosition { get; set; }
	public static Quaternion CameraRotation { get; set; } = Quaternion.identity;
	public static float CameraFOV { get; set; } = 60f;

	public static void Claim(Object claimer)
	{
		s_Claims.Add(claimer);
	}

	public static void Release(Object claimer)
	{
		s_Claims.Remove(claimer);
		if (IsCutsceneEnded && s_Claims.Count == 0)
		{
			IsCutsceneActive = false;
			IsCutsceneEnded = false;
		}
	}
}
