/*
 * Keeps a static list of enabled gravity sources and combines their pull at a world position.
 * Non-exclusive sources are summed, and exclusive sources are summed separately. The result is
 * blended toward the exclusive sum by the largest exclusive ratio. Subclasses supply each source's
 * pull by overriding GetMagnitude.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	public class GravitySource : MonoBehaviour
	{
		public enum FalloffType
		{
			constant = 0,
			linear,
			exponential,
		}

		/// <summary>
		/// Sources join on enable and leave on disable, so only enabled sources contribute.
		/// </summary>
		public static List <GravitySource> s_AllSources = new List <GravitySource> ();

		public float m_Intensity;
		public float m_Range;
		public FalloffType m_Falloff;
		public bool m_Exclusive;

		[SerializeField]
		TransformMirrorWorldPosRot m_CachedTransform = new TransformMirrorWorldPosRot ();

		protected Vector3 Position
		{
			get { return m_CachedTransform.position; }
		}

		protected Quaternion Rotation
		{
			get { return m_CachedTransform.rotation; }
		}

		protected virtual Vector3 GetMagnitude (Vector3 worldPosition, ref float ratio)
		{
			return VectorUtils.zero3;
		}

		private void OnEnable ()
		{
			m_CachedTransform.Apply (transform);

			s_AllSources.Add (this);
		}

		private void OnDisable()
		{
			s_AllSources.Remove (this);
		}

		public static Vector3 Get (Vector3 worldPos)
		{
			int num = s_AllSources.Count;

			if (num > 0)
			{
				Vector3 accumVector = VectorUtils.zero3;
				float exclusiveRatio = 0.0f;

				Vector3 localAccum = VectorUtils.zero3;
				float localRatio = 0.0f;

				for (int i = 0; i < num; i++)
				{
					GravitySource src = s_AllSources [i];
					// Reset per source, so one that writes no ratio does not take the previous one.
					localRatio = 0.0f;

					if (src.m_Exclusive)
					{
						localAccum += src.GetMagnitude (worldPos, ref localRatio);
						exclusiveRatio = Mathf.Max (exclusiveRatio, localRatio);
					}
					else
					{
						accumVector += src.GetMagnitude (worldPos, ref localRatio);
					}
				}

				if (exclusiveRatio > 0.0f)
				{
					// Vector3.Lerp clamps the ratio to 0..1; a non-exclusive sum of (0,-10,0), an
					// exclusive sum of (0,0,-5) and a ratio of 0.4 give (0,-6,-2).
					accumVector = Vector3.Lerp (accumVector, localAccum, exclusiveRatio);
				}

				return accumVector;
			}

			// Without any enabled source the physics default applies; with sources present but
			// none in range the result is zero.
			return Physics.gravity;
		}

		public static bool AnyGravity (Vector3 pos)
		{
			return (Get (pos).sqrMagnitude > 0.0001f);
		}

		public static Vector3 Up (Vector3 pos)
		{
			return -(Get (pos).normalized);
		}

		public static Vector3 Direction (Vector3 pos)
		{
			return Get (pos).normalized;
		}
	}
}
