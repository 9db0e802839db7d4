// Stand-in for the Unity engine: AnimationCurve (Hermite keys), Keyframe, Gradient (inspector data only).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time;
		[SerializeField] float m_Value;
		[SerializeField] float m_InTangent;
		[SerializeField] float m_OutTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Keys;

		public AnimationCurve() { m_Keys = new Keyframe[0]; }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Kept sorted by time.
		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Length; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		// Cubic Hermite between neighbouring keys (out tangent of the left, in tangent of the right);
		// held at the end values outside the keys; 0 for an empty curve.
		public float Evaluate(float time)
		{
			Keyframe[] k = m_Keys;
			if (k.Length == 0)
			{
				return 0f;
			}
			if (time <= k[0].time)
			{
				return k[0].value;
			}
			int last = k.Length - 1;
			if (time >= k[last].time)
			{
				return k[last].value;
			}
			int i = 0;
			while (time >= k[i + 1].time)
			{
				i++;
			}
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			float s = (time - a.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}
	}

	// Colour gradient set in the inspector; src only creates and keeps it.
	[Serializable]
	public class Gradient
	{
	}
}
