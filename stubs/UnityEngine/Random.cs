// Stand-in for Unity's Random (UnityEngine): a seeded generator so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity seeds its generator differently on each run; this one always starts from seed 0,
        /// so the same calls give the same numbers.
        /// </summary>
        static System.Random rng = new System.Random(0);

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive < minInclusive) return maxExclusive + 1 + rng.Next(minInclusive - maxExclusive);
            return rng.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        }

        public static float value { get { return (float)rng.NextDouble(); } }

        internal static void Reset() { rng = new System.Random(0); }
    }
}
