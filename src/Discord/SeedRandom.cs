// Project type: a random source seeded from a string, giving the same sequence on every run.
using UnityEngine;

namespace Discord
{
    public class SeedRandom
    {
        private System.Random m_Random;

        /// <summary>
        /// The seed is an FNV-1a hash of the string, which (unlike string.GetHashCode) is the same
        /// in every run.
        /// </summary>
        public SeedRandom(string seed)
        {
            uint hash = 2166136261;
            for (int i = 0; i < seed.Length; ++i)
            {
                hash = (hash ^ seed[i]) * 16777619;
            }
            m_Random = new System.Random((int)(hash & 0x7FFFFFFF));
        }

        /// <summary>
        /// In [0, 1).
        /// </summary>
        public float value
        {
            get { return (float)m_Random.NextDouble(); }
        }

        /// <summary>
        /// In [0, max).
        /// </summary>
        public int Range(int max)
        {
            return m_Random.Next(max);
        }

        /// <summary>
        /// Uniform over the unit disc.
        /// </summary>
        public Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * MathUtils.TWO_PI;
                float distance = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * distance, Mathf.Sin(angle) * distance);
            }
        }
    }
}
