using UnityEngine;

using Discord;

public partial class NestedPrefabScatter
{
	/// <summary>
	/// Places one scattered prefab near pos: kept with m_Probability times m_ProbabilityByRadius
	/// (by distance from the centre over m_Radius), dropped onto m_LayerMask ground along the
	/// object's down axis, refused when no ground is hit or a blocker covers the point. The up
	/// axis follows the ground normal (or the object's up), leans away from the centre and
	/// varies by m_NormalVariation; the facing turns by up to m_FacingVariation of a full turn;
	/// the point sinks by m_GroundOffset times the scale, and the scale varies by m_ScaleVariance.
	/// </summary>
	bool GetSpawnPosition( Vector3 pos, float scale, out Vector3 position, out Quaternion rotation, out Vector3 spawnScale, out int slot )
	{
		position = pos;
		rotation = transform.rotation;
		spawnScale = VectorUtils.one3 * scale;
		slot = m_RandSrc.Range( m_Prefabs.Length );

		Vector3 fromCentre = pos - transform.position;
		float frac = (m_Radius > 0.0f) ? Mathf.Min( 1.0f, fromCentre.magnitude / m_Radius ) : 0.0f;
		if (m_RandSrc.value > m_Probability * m_ProbabilityByRadius.Evaluate( frac ))
		{
			return false;
		}

		Vector3 up = transform.rotation.Up();
		RaycastHit hit;
		if (!Physics.Raycast( pos + up * m_Radius, -up, out hit, m_Radius * 2.0f, m_LayerMask.value ))
		{
			return false;
		}
		if (IsBlocked( hit.point, scale ))
		{
			return false;
		}

		Vector3 normal = m_followTerrainNormal ? hit.normal : up;
		Vector3 away = VectorUtils.ProjectOntoPlane( fromCentre, up ).SafeNormalize();
		normal += away * (Mathf.Pow( frac, m_NormalAwayFromCentreCurve ) * m_NormalAwayFromCentreScale);
		Vector2 wobble = m_RandSrc.insideUnitCircle * m_NormalVariation;
		normal = (normal + transform.rotation * new Vector3( wobble.x, 0.0f, wobble.y )).SafeNormalize();

		float facing = m_RandSrc.value * 360.0f * m_FacingVariation;
		rotation = Quaternion.FromToRotation( up, normal ) * transform.rotation * Quaternion.Euler( 0.0f, facing, 0.0f );

		float finalScale = scale * (1.0f + (m_RandSrc.value * 2.0f - 1.0f) * m_ScaleVariance);
		spawnScale = VectorUtils.one3 * finalScale;
		position = hit.point + normal * (m_GroundOffset * finalScale);
		return true;
	}
}
