/*
 * Four gravity source shapes each return their pull at a position and write to ratio how strong it
 * is, from 0 to 1. GravitySource.Get uses that ratio to weigh exclusive sources. Outside its range
 * each shape with a range returns zero and a ratio of 0.
 */
using UnityEngine;

namespace Discord
{
	public class ConstantGravitySource : GravitySource
	{
		/// <summary>
		/// Pulls along the source's own down direction at full intensity everywhere, whatever the
		/// position.
		/// </summary>
		protected override Vector3 GetMagnitude (Vector3 worldPosition, ref float ratio)
		{
			ratio = 1.0f;
			return Rotation.Down () * m_Intensity;
		}
	}

	public class PlanarGravitySource : GravitySource
	{
		private float GetDistance (Vector3 worldPosition)
		{
			Vector3 diff = worldPosition - Position;
			Vector3 norm = Rotation.Up ();

			// Only points on the up side of the plane get a distance; points on or below it count
			// as 0 and so feel full strength whenever the range is positive.
			if (Vector3.Dot (diff, norm) > 0.0f)
			{
				Plane p = new Plane (norm, Position);

				return p.GetDistanceToPoint (worldPosition);
			}

			return 0.0f;
		}

		protected override Vector3 GetMagnitude (Vector3 worldPosition, ref float ratio)
		{
			float distance = GetDistance (worldPosition);

			if (distance < m_Range)
			{
				switch (m_Falloff)
				{
					case FalloffType.constant:
					{
						ratio = 1.0f;
						return Rotation.Down () * m_Intensity;
					}
					case FalloffType.linear:
					{
						// With range 10 and distance 4 the ratio is 0.6, so the pull is 60% of
						// intensity; exponential squares this to 0.36.
						ratio = 1.0f - (distance / m_Range);
						float newInten = ratio * m_Intensity;
						return Rotation.Down () * newInten;
					}
					case FalloffType.exponential:
					{
						ratio = 1.0f - (distance / m_Range);
						ratio = ratio * ratio;
						float newInten = ratio * m_Intensity;
						return Rotation.Down () * newInten;
					}
				}
			}

			ratio = 0.0f;
			return VectorUtils.zero3;
		}
	}

	public class PlanetaryGravitySource : GravitySource
	{
		public float m_PlanetRadius;

		protected override Vector3 GetMagnitude (Vector3 worldPosition, ref float ratio)
		{
			Vector3 diff = worldPosition - Position;
			float dist = diff.magnitude;

			// Range is measured from the planet surface, so radius 100 and range 50 reach out to
			// 150 from the centre.
			if (dist < (m_PlanetRadius + m_Range))
			{
				switch (m_Falloff)
				{
					case FalloffType.constant:
					{
						ratio = 1.0f;
						Vector3 norm = (worldPosition - Position).normalized;
						return norm * -m_Intensity;
					}
					case FalloffType.linear:
					{
						if (dist <= m_PlanetRadius)
						{
							ratio = 1.0f;
							Vector3 norm = diff * (1.0f / dist);
							return norm * -m_Intensity;
						}
						else
						{
							Vector3 norm = diff * (1.0f / dist);
							// At distance 125 with radius 100 and range 50 the ratio is 0.5, a
							// half-strength pull toward the centre.
							ratio = 1.0f - ((dist - m_PlanetRadius) / m_Range);
							float inten = ratio * m_Intensity;
							return norm * -inten;
						}
					}
					case FalloffType.exponential:
					{
						// Measured from the surface as in linear mode, with full strength inside.
						Vector3 norm = diff * (1.0f / dist);
						// Clamp01 keeps points inside the planet at ratio 1 rather than above it;
						// at distance 125 as above the squared ratio is 0.25.
						ratio = Mathf.Clamp01 (1.0f - ((dist - m_PlanetRadius) / m_Range));
						ratio = ratio * ratio;
						float inten = ratio * m_Intensity;
						return norm * -inten;
					}
				}
			}

			ratio = 0.0f;
			return VectorUtils.zero3;
		}
	}

	public class PointGravitySource : GravitySource
	{
		protected override Vector3 GetMagnitude (Vector3 worldPosition, ref float ratio)
		{
			Vector3 diff = worldPosition - Position;
			float dist = diff.magnitude;

			// Range is measured from the centre point itself; the force points back toward it and,
			// in linear and exponential modes, fades to zero at the range edge.
			if (dist < m_Range)
			{
				switch (m_Falloff)
				{
					case FalloffType.constant:
					{
						ratio = 1.0f;
						Vector3 norm = (worldPosition - Position).normalized;
						return norm * -m_Intensity;
					}
					case FalloffType.linear:
					{
						Vector3 norm = diff * (1.0f / dist);
						ratio = 1.0f - (dist / m_Range);
						float inten = ratio * m_Intensity;
						return norm * -inten;
					}
					case FalloffType.exponential:
					{
						Vector3 norm = diff * (1.0f / dist);
						ratio = 1.0f - (dist / m_Range);
						ratio = ratio * ratio;
						float inten = ratio * m_Intensity;
						return norm * -inten;
					}
				}
			}

			ratio = 0.0f;
			return VectorUtils.zero3;
		}
	}
}
