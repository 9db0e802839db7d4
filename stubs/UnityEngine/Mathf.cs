// Stand-in for the Unity engine: Mathf, float maths helpers (angles in radians unless named Deg).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Tan(float f) { return MathF.Tan(f); }
		public static float Asin(float f) { return MathF.Asin(f); }
		public static float Acos(float f) { return MathF.Acos(f); }
		public static float Atan(float f) { return MathF.Atan(f); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }
		public static float Exp(float power) { return MathF.Exp(power); }
		// 1 for zero and positive values, -1 for negative.
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Floor(float f) { return MathF.Floor(f); }
		public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
		public static int CeilToInt(float f) { return (int)MathF.Ceiling(f); }
		// Halves round to the even integer.
		public static int RoundToInt(float f) { return (int)MathF.Round(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		// Hermite ease between from and to.
		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3f - 2f * t);
			return from + (to - from) * t;
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Math.Sign(target - current) * maxDelta;
		}

		// Wraps t into [0, length).
		public static float Repeat(float t, float length)
		{
			return Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		}

		// 2D gradient noise (own permutation and gradients), smooth, about 0..1, 0.5 on integer points.
		public static float PerlinNoise(float x, float y)
		{
			float fx = MathF.Floor(x), fy = MathF.Floor(y);
			int ix = (int)fx & 255, iy = (int)fy & 255;
			float dx = x - fx, dy = y - fy;
			float u = Fade(dx), v = Fade(dy);
			float n00 = Grad(s_Perm[s_Perm[ix] + iy], dx, dy);
			float n10 = Grad(s_Perm[s_Perm[ix + 1] + iy], dx - 1f, dy);
			float n01 = Grad(s_Perm[s_Perm[ix] + iy + 1], dx, dy - 1f);
			float n11 = Grad(s_Perm[s_Perm[ix + 1] + iy + 1], dx - 1f, dy - 1f);
			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			float n = nx0 + (nx1 - nx0) * v;
			// Unit gradients give |n| <= sqrt(0.5); spread that over 0..1.
			return 0.5f + n * 0.70710678f;
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		static float Grad(int hash, float x, float y)
		{
			float a = (hash & 15) * (PI / 8f);
			return MathF.Cos(a) * x + MathF.Sin(a) * y;
		}

		static readonly int[] s_Perm = MakePermutation();

		static int[] MakePermutation()
		{
			int[] p = new int[512];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}
			uint state = 0x2545F491u;
			for (int i = 255; i > 0; i--)
			{
				state = state * 1664525u + 1013904223u;
				int j = (int)((state >> 8) % (uint)(i + 1));
				int t = p[i];
				p[i] = p[j];
				p[j] = t;
			}
			for (int i = 0; i < 256; i++)
			{
				p[256 + i] = p[i];
			}
			return p;
		}
	}
}
