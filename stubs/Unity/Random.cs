// Stand-in for the Unity engine: Random, a seeded pseudo random source.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_random = new System.Random(12345);

        /// A float in [min, max].
        public static float Range(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        /// An int in [min, max).
        public static int Range(int min, int max)
        {
            return max > min ? s_random.Next(min, max) : min;
        }
    }
}
