// Stand-in for the Unity engine: Random, a deterministic xorshift128 generator with a fixed seed.
namespace UnityEngine
{
	public static class Random
	{
		const int c_DefaultSeed = 1;
		static uint s_X, s_Y, s_Z, s_W;
		static readonly object s_Lock = new object();

		static Random()
		{
			Reset(c_DefaultSeed);
		}

		// Restarts the sequence (the loop's Reset uses the default seed so every run repeats).
		internal static void Reset(int seed = c_DefaultSeed)
		{
			lock (s_Lock)
			{
				// Spread the seed over the four words with an LCG; xorshift needs a non-zero state.
				uint s = (uint)seed;
				s_X = s = s * 1812433253u + 1u;
				s_Y = s = s * 1812433253u + 1u;
				s_Z = s = s * 1812433253u + 1u;
				s_W = s * 1812433253u + 1u;
				if ((s_X | s_Y | s_Z | s_W) == 0u)
				{
					s_W = 1u;
				}
			}
		}

		static uint Next()
		{
			lock (s_Lock)
			{
				uint t = s_X ^ (s_X << 11);
				s_X = s_Y;
				s_Y = s_Z;
				s_Z = s_W;
				s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
				return s_W;
			}
		}

		// 0..1, both ends included.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		// min..max, both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min up to but not including max (from max excluded up to min when min > max).
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			long span = (long)max - min;
			long offset = (long)(Next() % (ulong)System.Math.Abs(span));
			return (int)(span > 0 ? min + offset : min - offset);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float sq = p.sqrMagnitude;
					if (sq <= 1f && sq > 1e-4f)
					{
						return p / Mathf.Sqrt(sq);
					}
				}
			}
		}
	}
}
