using System;
using System.Linq;
using UnityEngine;

namespace Discord
{
    #region Noise
    /// <summary>
    /// Noise generation, simplex noise and octave curl noise.
    /// </summary>
    public class Noise
	{
		#region Generation

		public static void GenerateNoise ()
		{}

		/// <summary>
		/// Raw noise for 1D.
		/// </summary>
		public unsafe static uint Raw1D (uint x)
		{
			// Shifting x into the high bits before mixing makes neighbouring inputs differ in many
			// bits. All arithmetic wraps silently in unchecked uint.
			x = (x << 13) ^ x;
			uint squared = x * x;
			uint first = (squared * 15731 + 789221) * x + 1376312589;
			uint second = (squared * 18301 + 263167) * x + 370248451;

			// Reverse the byte order of the second hash
			uint swapped = ((second << 8) & 0xff00ff00) | ((second >> 8) & 0x00ff00ff);
			// Together with the line above this reverses all four bytes, e.g. 0x11223344 becomes
			// 0x44332211, moving the fast-changing low bits to the top before the XOR.
			swapped = (swapped << 16) | (swapped >> 16);

			return first ^ swapped;
		}

		/// <summary>
		/// A single-polynomial variant of Raw1D without the second hash or byte swap; cheaper, but
		/// the low bits are less mixed.
		/// </summary>
		public unsafe static uint FastRaw1D (uint x)
		{
			x = (x << 13) ^ x;
			return (x * (x * x * 15731 + 789221) + 1376312589);
		}

		/// <summary>
		/// Raw noise for 2D.
		/// </summary>
		public unsafe static uint Raw2D (uint x, uint y)
		{
			// Each coordinate is shifted and XORed with the other, so Raw2D(x, y) and Raw2D(y, x)
			// generally differ.
			uint mixedX = (x << 13) ^ y;
			uint mixedY = (y << 13) ^ x;

			uint first = (mixedX * mixedX * 15731 + 789221) * mixedY + 1376312589;
			uint second = (mixedY * mixedY * 18301 + 263167) * mixedX + 370248451;

			// Reverse the byte order of the second hash
			uint swapped = ((second << 8) & 0xff00ff00) | ((second >> 8) & 0x00ff00ff);
			swapped = (swapped << 16) | (swapped >> 16);

			uint output = first ^ swapped;

			return output;
		}

		public unsafe static uint FastRaw2D (uint x, uint y)
		{
			// SimplexNoise relies on this hash only through "% 12", so changing it changes every
			// gradient pick and the look of all 2D simplex output.
			uint n = (x << 13) ^ (y * 8997587);
			return ((n ^ (y + x * 370248451)) * 15731 + x * 789221) * (x + y) + 1376312589;
		}

		/// <summary>
		/// Raw noise for 3D
		/// </summary>
		public unsafe static uint Raw3D (uint x, uint y, uint z)
		{
			// Hashing the pairs (x,y), (y,z), (z,x) makes every coordinate feed two of the three
			// partial hashes before the final fold.
			uint noise1 = Raw2D (x, y);
			uint noise2 = Raw2D (y, z);
			uint noise3 = Raw2D (z, x);

			uint combined = noise1 + (noise2 * 8997587u);
			uint combined2 = noise2 + (noise3 * 370248451u);

			return Raw2D (combined, combined2);
		}

		/// <summary>
		/// Raw 1D noise, converted directly into float (0 to 1)
		/// </summary>
		public unsafe static float Raw1DFloat (uint x)
		{
			// 2.3283064e-10 is 1/2^32, so the full uint range maps onto [0, 1); uint.MaxValue
			// lands just under 1 after float rounding.
			return Raw1D (x) * 2.3283064e-10f;
		}

		/// <summary>
		/// Raw 1D noise, converted directly into float (-1 to 1)
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		public unsafe static float Raw1DSignedFloat (uint x)
		{
			float unsigned = Raw1D (x) * 2.3283064e-10f;
			// The sign comes from a second hash at an offset input, so the magnitude and the sign
			// are not taken from the same bits. The result lies in (-1, 1).
			if ((Raw1D (x + 8721) & 1) == 0)
				return unsigned;
			return -unsigned;
		}

		/// <summary>
		/// Raw 2D noise, converted directly into float (0 to 1)
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public unsafe static float Raw2DFloat (uint x, uint y)
		{
			return Raw2D (x, y) * 2.3283064e-10f;
		}

		/// <summary>
		/// Raw 2D noise, converted directly into float (-1 to 1)
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public unsafe static float Raw2DSignedFloat (uint x, uint y)
		{
			float unsigned = Raw2D (x, y) * 2.3283064e-10f;

			// Supposed to have better quality by using a different seed to sample a sign
			if ((Raw2D (x + 8721, y + 1928) & 1) == 0)
				return unsigned;
			return -unsigned;
		}

		/// <summary>
		/// Raw 3D noise, converted directly into float (0 to 1)
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="z">The z coordinate.</param>
		public unsafe static float Raw3DFloat (uint x, uint y, uint z)
		{
			return Raw3D (x, y, z) * 2.3283064e-10f;
		}

		/// <summary>
		/// Where the magic happens.
		/// </summary>
		public static float InterpolatedNoise1D (float x)
		{
			// Negative inputs are mirrored, so the curve is symmetric about 0 and the (uint) cast
			// below never sees a negative value.
			x = Mathf.Abs (x);
			float floor = Mathf.Floor (x);
			float fractional = x - floor;

			// convert floor to index
			uint min = (uint)floor;
			uint max = min + 1;

			float p0 = Raw1DFloat (min);
			float p3 = Raw1DFloat (max);

			// Linear interpolation between integer lattice values. For example, x = 2.25 gives
			// p(2) + 0.25 * (p(3) - p(2)). The slope jumps at every integer.
			return p0 + (p3 - p0) * fractional;
		}

		/// <summary>
		/// Where the magic happens, but interpolating to a signed value.
		/// x = 0.0 averages (0, 1)
		/// x = 0.5 averages (0.5, 1.5)
		/// </summary>
		public static float InterpolatedSignedNoise1D (float x)
		{
			// Mirroring negative inputs makes f(-x) == f(x), so the signed curve is also symmetric
			// about 0.
			x = Mathf.Abs (x);
			float floor = Mathf.Floor (x);
			float fractional = x - floor;

			// convert floor to index
			uint min = (uint)floor;
			uint max = min + 1;

			float p0 = Raw1DSignedFloat (min);
			float p3 = Raw1DSignedFloat (max);

			return p0 + (p3 - p0) * fractional;
		}

		/// <summary>
		/// Generate a noise array across 1D, using octaves of the original noise.
		/// </summary>
		public static float Octave1D (float x, float persistence, int octaves = 4)
		{
			// Each octave doubles the frequency and scales its weight by persistence. With
			// persistence 0.5 and 4 octaves the weights are 1, 0.5, 0.25, 0.125, and finalAmp is
			// 1.875.
			float result = 0f;
			float frequency = 1f;
			float octaveMultiplier = 1f;
			float finalAmp = 0f;

			for (int i = 0; i < octaves; ++i) {

				// Turbulence using interpolated noise
				result += InterpolatedNoise1D (x * frequency) * octaveMultiplier;

				// Move to next octave
				frequency *= 2f;
				// Summing the weights used lets the division below keep the result inside the
				// single-octave range. With octaves <= 0 this sum stays 0 and the division gives
				// NaN.
				finalAmp += octaveMultiplier;
				octaveMultiplier *= persistence;
			}

			// Standardise result between 0 and 1
			return result / finalAmp;
		}
		#endregion Generation
	}
	#endregion Noise

	#region SimplexNoise
	internal class SimplexNoise
	{
		#region var
		/// <summary>
		/// Twelve 3D gradient vectors laid out flat, three ints each. An index is always hash % 12
		/// * 3, so the highest index read is 35.
		/// </summary>
		public readonly static int[] s_grad3 = {

			1,1,0,
			-1,1,0,
			1,-1,0,
			-1,-1,0,
			1,0,1,
			-1,0,1,
			1,0,-1,
			-1,0,-1,
			0,1,1,
			0,-1,1,
			0,1,-1,
			0,-1,-1
		};
		#endregion var

		#region Static Methods

		/// <summary>
		/// 2D dot product. t = x * y
		/// </summary>
		static float SimplexDot (uint g, float x, float y)
		{
			// g must already be a multiple of 3 that points at the start of one gradient. Only x
			// and y are read, so the 2D case ignores the z component.
			return s_grad3 [g] * x + s_grad3 [g + 1] * y;
		}

		/// <summary>
		/// 3D dot product. t = x * y * z
		/// </summary>
		static float SimplexDot (uint g, float x, float y, float z)
		{
			return s_grad3 [g] * x + s_grad3 [g + 1] * y + s_grad3 [g + 2] * z;
		}

		/// <summary>
		/// Simplex noises in 2D. Returns output to out using dot product of derivative. Going to be a bit ugly.
		/// </summary>
		/// <param name="x">X coordinate.</param>
		/// <param name="y">Y coordinate.</param>
		/// <param name="dx">X dot product.</param>
		/// <param name="dy">Y dot product.</param>
		public static unsafe float Simplex2D (float x, float y, out float dx, out float dy)
		{
			float n0 = 0f, n1 = 0f, n2 = 0f;
			float t0 = 0, t1, t2;

			// F2 = 0.5 * (Mathf.Sqrt (3.0f) - 1.0f) 
			float F2 = 0.36602540378f;

			// Skew input space to figure out what simplex cell we're in
			float skew = (x + y) * F2;
			// FloorToInt rather than a cast, so negative coordinates round down into the correct
			// cell instead of toward zero.
			int i = Mathf.FloorToInt (x + skew);
			int j = Mathf.FloorToInt (y + skew);

			// G2 = (3.0 - Math::sqrt(3.0)) / 6.0
			float G = 0.211324865405f;

			// unskew the cell origin
			float t = (i + j) * G;
			float cellOriginX = i - t;
			float cellOriginY = j - t;

			// unskew the distance from cell origin to point /coordinate
			float distOriginX = x - cellOriginX;
			float distOriginY = y - cellOriginY;

			// (i1, j1) is the middle corner, chosen by which half of the skewed square the point
			// lies in. The first and last corners are always (0,0) and (1,1).
			int i1, j1;

			/*  For simplex grid:

				Triangle where total_xy = 1.0

				0.0	----------
				  	\        /
				  	 \      /
				   	  \    /
				    total_xy 
				     /     \
				    /       \
				   /         \
				1.0	----------	 
				2.0

				(x,y-offset).   (x,y).  (x+,y+)
			*/
			if (distOriginX > distOriginY) {
				// Lower triangle or (total_xy < 1.0)
				i1 = 1;
				// distOriginX > distOriginY puts the point in the lower triangle, so the path goes
				// (0,0) -> (1,0) -> (1,1).
				j1 = 0;
			} else {
				// Upper triangle or (1.0 < total_xy).
				i1 = 0;
				j1 = 1;
			}

			// A step of (1, 0) in (i, j) means a step of (1 - c, -c) in (x, y), and
			// a step of (0, 1) in (i, j) means a step of (-c, 1 - c) in (x, y), where
			// c = (3 - sqrt(3)) / 6

			float x1 = distOriginX - i1 + G; // Offsets for middle corner in (x, y) unskewed coords
			float y1 = distOriginY - j1 + G;
			float x2 = distOriginX - 1.0f + 2.0f * G; // Offsets for last corner in (x, y) unskewed coords
			float y2 = distOriginY - 1.0f + 2.0f * G;

			// Work out the hashed gradient indices of the three simplex corners
			uint ii = (uint)(i & 0x000000ff);
			uint jj = (uint)(j & 0x000000ff);

			// Calculate adjacent points
			uint ip1 = ii + (uint)i1, jp1 = jj + (uint)j1;

			// Modulo by 12 to select one of the gradients
			uint gi0 = Noise.FastRaw2D (ii, jj) % 12;
			uint gi1 = Noise.FastRaw2D (ip1, jp1) % 12;
			uint gi2 = Noise.FastRaw2D (ii + 1, jj + 1) % 12;

			// Turns the gradient number 0..11 into its first index in s_grad3.
			gi0 *= 3;
			gi1 *= 3;
			gi2 *= 3;

			// Calculate corner noise contribution
			float noise1 = s_grad3 [gi0] * distOriginX + s_grad3 [gi0 + 1] * distOriginY;
			float noise2 = s_grad3 [gi1] * x1 + s_grad3 [gi1 + 1] * y1;
			float noise3 = s_grad3 [gi2] * x2 + s_grad3 [gi2 + 1] * y2;

			dx = 0f;
			dy = 0f;

			// Calculate the contribution from the three corners
			t0 = 0.5f - distOriginX * distOriginX - distOriginY * distOriginY;
			// Each corner contributes only inside a radius of sqrt(0.5); outside that, the falloff
			// t is treated as zero, both for the value and the derivative.
			if (t0 > 0) {
				float t02 = t0 * t0;
				float t03 = t02 * t02;
				n0 = t03 * noise1;
				// Max(dx) == -8t0^2 * x0 * (x0 * gx + y0 * gy) + t0^4 * gx (this isn't exact since the 64 changes with dx)
				dx += (-8.0f * t02 * t0 * distOriginX * noise1 + t03 * s_grad3 [gi0]);
				dy += (-8.0f * t02 * t0 * distOriginY * noise1 + t03 * s_grad3 [gi0 + 1]);

			}

			t1 = 0.5f - x1 * x1 - y1 * y1;
			if (t1 > 0) {
				float t12 = t1 * t1;
				float t13 = t12 * t12;
				n1 = t13 * noise2;
				// Max(dx) == -8t1^2 * x1 * (x1 * gx + y1 * gy) + t1^4 * gx (this isn't exact since the 64 changes with dx)
				dx += (-8.0f * t12 * t1 * x1 * noise2 + t13 * s_grad3 [gi1]);
				dy += (-8.0f * t12 * t1 * y1 * noise2 + t13 * s_grad3 [gi1 + 1]);

			}

			t2 = 0.5f - x2 * x2 - y2 * y2;
			if (t2 > 0) {
				float t22 = t2 * t2;
				float t23 = t22 * t22;
				n2 = t23 * noise3;
				// Max(dx) == -8t2^2 * x2 * (x2 * gx + y2 * gy) + t2^4 * gx (this isn't exact since the 64 changes with dx)
				dx += (-8.0f * t22 * t2 * x2 * noise3 + t23 * s_grad3 [gi2]);
				dy += (-8.0f * t22 * t2 * y2 * noise3 + t23 * s_grad3 [gi2 + 1]);

			}

			// Local spread
			dx *= 10.0f;
			dy *= 10.0f;

			// Return simple simplex sample.
			return 70.0f * (n0 + n1 + n2);
		}

		/// <summary>
		/// The same as the overload with derivatives, minus the dx/dy work. The two must keep
		/// identical hashing and cell logic so that values match.
		/// </summary>
		public static float Simplex2D (float x, float y)
		{
			float n0 = 0f, n1 = 0f, n2 = 0f;

			float F2 = 0.36602540378f;
			float t0, t1, t2, t;

			float skew = (x + y) * F2;
			int i = Mathf.FloorToInt (x + skew);
			int j = Mathf.FloorToInt (y + skew);

			float G = 0.211324865405f;

			t = (i + j) * G;
			float cellOriginX = i - t;
			float cellOriginY = j - t;

			float distOriginX = x - cellOriginX;
			float distOriginY = y - cellOriginY;

			int i1, j1;
			if (distOriginX > distOriginY) {
				i1 = 1;
				j1 = 0;
			} else {
				i1 = 0;
				j1 = 1;
			}

			float x1 = distOriginX - i1 + G;
			float y1 = distOriginY - j1 + G;
			float x2 = distOriginX - 1.0f + 2.0f * G;
			float y2 = distOriginY - 1.0f + 2.0f * G;

			uint ii = (uint)(i & 0x000000ff);
			uint jj = (uint)(j & 0x000000ff);

			uint ip1 = ii + (uint)i1, jp1 = jj + (uint)j1;

			uint gi0 = Noise.FastRaw2D (ii, jj) % 12;
			uint gi1 = Noise.FastRaw2D (ip1, jp1) % 12;
			uint gi2 = Noise.FastRaw2D (ii + 1, jj + 1) % 12;

			gi0 *= 3;
			gi1 *= 3;
			gi2 *= 3;

			float noise1 = s_grad3 [gi0] * distOriginX + s_grad3 [gi0 + 1] * distOriginY;
			float noise2 = s_grad3 [gi1] * x1 + s_grad3 [gi1 + 1] * y1;
			float noise3 = s_grad3 [gi2] * x2 + s_grad3 [gi2 + 1] * y2;

			t0 = 0.5f - distOriginX * distOriginX - distOriginY * distOriginY;
			if (t0 > 0) {
				float t02 = t0 * t0;
				float t03 = t02 * t02;
				n0 = t03 * noise1;
			}

			t1 = 0.5f - x1 * x1 - y1 * y1;
			if (t1 > 0) {
				float t12 = t1 * t1;
				float t13 = t12 * t12;
				n1 = t13 * noise2;
			}

			t2 = 0.5f - x2 * x2 - y2 * y2;
			if (t2 > 0) {
				float t22 = t2 * t2;
				float t23 = t22 * t22;
				n2 = t23 * noise3;
			}

			return 70.0f * (n0 + n1 + n2);
		}

		/// <summary>
		/// Simplex noises in 3D. Returns output to out using dot product of derivative. Going to be a bit ugly.
		/// </summary>
		public static float Simplex3D (float x, float y, float z, out float dx, out float dy, out float dz)
		{

			float n0, n1, n2, n3; // Noise contributions from the four simplex corners
			float t0, t1, t2, t;

			// Skew the input
			float F3 = 0.33333333f;
			// F3 = 1/3 skews the cube lattice. G3 = 1/6 below undoes that skew.
			t = (x + y + z) * F3;
			int i = Mathf.FloorToInt (x + t);
			int j = Mathf.FloorToInt (y + t);
			int k = Mathf.FloorToInt (z + t);

			// Unskew the cell origin
			float G3 = 0.166666667f;
			t = (i + j + k) * G3;

			float cellOriginX = i - t;
			float cellOriginY = j - t;
			float cellOriginZ = k - t;

			// Unskew the distance from cell origin to point coordinate
			float distOriginX = x - cellOriginX;
			float distOriginY = y - cellOriginY;
			float distOriginZ = z - cellOriginZ;

			// For the 3D case, the simplex shape is a slightly irregular tetrahedron.
			// Determine which simplex we are in.
			int i1, j1, k1; // Offsets for second corner of simplex in (i, j, k) coords
			int i2, j2, k2; // Offsets for third corner of simplex in (i, j, k) coords

			// The ordering of the three offsets picks one of six tetrahedra. Ties use >= in the
			// first branch and < in the second, so every point falls into exactly one case.
			if (distOriginX >= distOriginY) {
				if (distOriginY >= distOriginZ) {
					i1 = 1;
					j1 = 0;
					k1 = 0;
					i2 = 1;
					j2 = 1;
					k2 = 0;
				} else if (distOriginX >= distOriginZ) {
					i1 = 1;
					j1 = 0;
					k1 = 0;
					i2 = 1;
					j2 = 0;
					k2 = 1;
				} else {
					i1 = 0;
					j1 = 0;
					k1 = 1;
					i2 = 1;
					j2 = 0;
					k2 = 1;
				}
			} else {
				if (distOriginY < distOriginZ) {
					i1 = 0;
					j1 = 0;
					k1 = 1;
					i2 = 0;
					j2 = 1;
					k2 = 1;
				} else if (distOriginX < distOriginZ) {
					i1 = 0;
					j1 = 1;
					k1 = 0;
					i2 = 0;
					j2 = 1;
					k2 = 1;
				} else {
					i1 = 0;
					j1 = 1;
					k1 = 0;
					i2 = 1;
					j2 = 1;
					k2 = 0;
				}
			}
			// A step of (1,0,0) in (i, j, k) means a step of (1-c, -c, -c) in (x,y,z),
			// a step of (0,1,0) in (i, j, k) means a step of (-c, 1-c, -c) in (x,y,z), and
			// a step of (0,0,1) in (i, j, k) means a step of (-c, -c, 1-c) in (x,y,z), where
			// c = 1/6

			float x1 = distOriginX - i1 + G3;
			float y1 = distOriginY - j1 + G3;
			float z1 = distOriginZ - k1 + G3;
			float x2 = distOriginX - i2 + 2.0f * G3;
			float y2 = distOriginY - j2 + 2.0f * G3;
			float z2 = distOriginZ - k2 + 2.0f * G3;
			// -1 + 3 * G3 = -1 + 0.5, the offset to the far corner (1,1,1).
			float x3 = distOriginX - 1.0f + 0.5f;
			float y3 = distOriginY - 1.0f + 0.5f;
			float z3 = distOriginZ - 1.0f + 0.5f;

			int ii = i & 255;
			int jj = j & 255;
			int kk = k & 255;

			// Work out the hashed gradient indices of the four simplex corners
			uint gi0 = Noise.Raw3D ((uint)ii, (uint)jj, (uint)kk) % 12;
			uint gi1 = Noise.Raw3D ((uint)(ii + i1), (uint)(jj + j1), (uint)(kk + k1)) % 12;
			uint gi2 = Noise.Raw3D ((uint)(ii + i2), (uint)(jj + j2), (uint)(kk + k2)) % 12;
			uint gi3 = Noise.Raw3D ((uint)(ii + 1), (uint)(jj + 1), (uint)(kk + 1)) % 12;

			// Calculate the contribution from the four corners
			float noise0 = SimplexDot (gi0 * 3, distOriginX, distOriginY, distOriginZ);
			float noise1 = SimplexDot (gi1 * 3, x1, y1, z1);
			float noise2 = SimplexDot (gi2 * 3, x2, y2, z2);
			float noise3 = SimplexDot (gi3 * 3, x3, y3, z3);

			// Convert t to n using (t.x * t.x)^4
			t0 = Mathf.Max (0.0f, 0.6f - distOriginX * distOriginX - distOriginY * distOriginY - distOriginZ * distOriginZ);
			float t02 = t0 * t0;
			float t03 = t02 * t02;
			n0 = t03 * noise0;

			t1 = Mathf.Max (0.0f, 0.6f - x1 * x1 - y1 * y1 - z1 * z1);
			float t12 = t1 * t1;
			float t13 = t12 * t12;
			n1 = t13 * noise1;

			t2 = Mathf.Max (0.0f, 0.6f - x2 * x2 - y2 * y2 - z2 * z2);
			float t22 = t2 * t2;
			float t23 = t22 * t22;
			n2 = t23 * noise2;

			float t3 = Mathf.Max (0.0f, 0.6f - x3 * x3 - y3 * y3 - z3 * z3);
			float t32 = t3 * t3;
			float t33 = t32 * t32;
			n3 = t33 * noise3;

			// Max(dx) == -8^3 * x0^2 * (x0 * gx + y0 * gy + z0 * gz) + 8^3 * gx (this is not exact as t varies where dx is calculated)
			dx = (-8.0f * t02 * t0 * distOriginX * noise0 + t03 * s_grad3 [gi0 * 3]);
			dy = (-8.0f * t02 * t0 * distOriginY * noise0 + t03 * s_grad3 [gi0 * 3 + 1]);
			dz = (-8.0f * t02 * t0 * distOriginZ * noise0 + t03 * s_grad3 [gi0 * 3 + 2]);

			dx += (-8.0f * t12 * t1 * x1 * noise1 + t13 * s_grad3 [gi1 * 3]);
			dy += (-8.0f * t12 * t1 * y1 * noise1 + t13 * s_grad3 [gi1 * 3 + 1]);
			dz += (-8.0f * t12 * t1 * z1 * noise1 + t13 * s_grad3 [gi1 * 3 + 2]);

			dx += (-8.0f * t22 * t2 * x2 * noise2 + t23 * s_grad3 [gi2 * 3]);
			dy += (-8.0f * t22 * t2 * y2 * noise2 + t23 * s_grad3 [gi2 * 3 + 1]);
			dz += (-8.0f * t22 * t2 * z2 * noise2 + t23 * s_grad3 [gi2 * 3 + 2]);

			dx += (-8.0f * t32 * t3 * x3 * noise3 + t33 * s_grad3 [gi3 * 3]);
			dy += (-8.0f * t32 * t3 * y3 * noise3 + t33 * s_grad3 [gi3 * 3 + 1]);
			dz += (-8.0f * t32 * t3 * z3 * noise3 + t33 * s_grad3 [gi3 * 3 + 2]);

			// Local spread
			dx *= 5.0f;
			dy *= 5.0f;
			dz *= 5.0f;

			// Return simple simplex sample.
			return 32.0f * (n0 + n1 + n2 + n3);
		}
		#endregion Static Methods
	}
	#endregion SimplexNoise

	internal class OctaveNoise
	{
		public static float Octave2D (float x, float y, float persistence, uint octaves = 4)
		{
			float result = 0f;
			float frequency = 1f;
			float octaveMultiplier = 1f;
			float finalAmp = 0f;

			// Simplex output is signed, so the weighted average lies roughly in [-1, 1], not [0,
			// 1]. octaves = 0 divides by zero and gives NaN.
			for (uint i = 0; i < octaves; ++i) {

				// Turbulence using full Simplex noise
				result += SimplexNoise.Simplex2D (x * frequency, y * frequency) * octaveMultiplier;

				// Move to next octave
				frequency *= 2f;
				finalAmp += octaveMultiplier;
				octaveMultiplier *= persistence;
			}

			// Standardise result between 0 and 1 (not including -1, d'oh)
			return result / finalAmp;
		}

		public static float Octave3D (float x, float y, float z, float persistence, uint octaves = 4)
		{
			float result = 0f;
			float frequency = 1f;
			float octaveMultiplier = 1f;
			float finalAmp = 0f;

			for (uint i = 0; i < octaves; ++i) {

				// Turbulence using full Simplex noise
				float dontcare, dontcare1, dontcare2;
				// The derivatives are computed and thrown away; Simplex3D has no overload without
				// them.
				result += SimplexNoise.Simplex3D (x * frequency, y * frequency, z * frequency, out dontcare, out dontcare1, out dontcare2) * octaveMultiplier;

				// Move to next octave
				frequency *= 2f;
				finalAmp += octaveMultiplier;
				octaveMultiplier *= persistence;
			}

			// Standardise result between 0 and 1 (not including -1, d'oh)
			return result / finalAmp;
		}
	}

	internal class CurlNoise
	{
		/// <summary>
		/// Curl the specified parametres. No attempt has been made to simplify or optimise the method.
		/// This takes in parameters as references from a dot product method in an attempt to minimise indexing and saving computations.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="dx">X dot product of current point.</param>
		/// <param name="dy">Y dot product of current point.</param>
		public static void Curl2D (float x, float y, out float dx, out float dy)
		{
			// Pass in at call
			float ndx, ndy;

			// Get noise
			SimplexNoise.Simplex2D (x, y, out ndx, out ndy);

			// Return curl using dot derivative
			dx = ndy;
			dy = -ndx;
		}

		/// <summary>
		/// Curl the specified parametres. No attempt has been made to simplify or optimise the method.
		/// This takes in parameters as references from a dot product method in an attempt to minimise indexing and saving computations.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="z">The z coordinate</param>
		/// <param name="dx">X dot product of current point.</param>
		/// <param name="dy">Y dot product of current point.</param>
		/// <param name="dz">Z dot product of current point.</param>
		public static void Curl3D (float x, float y, float z, out float dx, out float dy, out float dz)
		{
			// Pass in at call
			float ndx, ndy, ndz;

			// Get noise
			SimplexNoise.Simplex3D (x, y, z, out ndx, out ndy, out ndz);

			// Return curl using dot derivative
			dx = ndy - ndz;
			dy = ndz - ndx;
			dz = ndx - ndy;
		}

		/// <summary>
		/// Curl the specified parameters. No attempt has been made to simplify or optimise the method.
		/// This takes in parameters as references from a dot product method in an attempt to minimise indexing and saving computations.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public static void OctaveCurl2D (float x, float y, out float dx, out float dy, float persistence, uint octaves = 4)
		{
			// Pass in at calling point
			float octaveDx = 0f;
			float octaveDy = 0f;
			float frequency = 1f;
			float octaveMultiplier = 1f;
			float finalAmplitude = 0f;

			for (uint i = 0; i < octaves; ++i) {

				float curlDx, curlDy;
				Curl2D (x * frequency, y * frequency, out curlDx, out curlDy);

				octaveDx += (curlDx * octaveMultiplier);
				octaveDy += (curlDy * octaveMultiplier);

				// Move to next octave
				frequency *= 2.0f;
				finalAmplitude += octaveMultiplier;
				octaveMultiplier *= persistence;
			}

			// Return curl using dot derivative
			dx = octaveDx / finalAmplitude;
			dy = octaveDy / finalAmplitude;
		}

		/// <summary>
		/// Curl the specified parameters. No attempt has been made to simplify or optimise the method.
		/// This takes in parameters as references from a dot product method in an attempt to minimise indexing and saving computations.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="z">The z coordinate.</param>
		[CodeStandardsIgnore]
		public static void OctaveCurl3D (float x, float y, float z, out float dx, out float dy, out float dz, float persistence, uint octaves = 4)
		{
			// Pass in at calling point
			float octaveDx = 0f;
			float octaveDy = 0f;
			float octaveDz = 0f;

			float frequency = 1f;
			float octaveMultiplier = 1f;
			float finalAmplitude = 0f;

			for (uint i = 0; i < octaves; ++i) {
				
				float curlDx, curlDy, curlDz;
				Curl3D (x * frequency, y * frequency, z * frequency, out curlDx, out curlDy, out curlDz);
	
				octaveDx += (curlDx * octaveMultiplier);
				octaveDy += (curlDy * octaveMultiplier);
				octaveDz += (curlDz * octaveMultiplier);

				// Move to next octave
				frequency *= 2.0f;
				finalAmplitude += octaveMultiplier;
				octaveMultiplier *= persistence;
			}

			// Return curl using dot derivative
			dx = octaveDx / finalAmplitude;
			dy = octaveDy / finalAmplitude;
			dz = octaveDz / finalAmplitude;
		}
	}
}
