// Stand-in for UnityEngine.Random, backed by System.Random; InitState seeds it so a run repeats
// (EngineHost.Reset seeds it with 0).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // max exclusive; returns min when max <= min.
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

        // max inclusive.
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)(rng.Next(0, 1 << 24) / (double)((1 << 24) - 1));
        }
    }
}
