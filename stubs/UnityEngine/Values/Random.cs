// Stand-in for UnityEngine (engine runtime): the engine's shared random generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random Rng = new System.Random();
        static readonly object Gate = new object();
        // Integer form: max is excluded (min when the range is empty).
        public static int Range(int min, int max) { if (max <= min) return min; lock (Gate) return Rng.Next(min, max); }
        // Float form: both ends can come out.
        public static float Range(float min, float max) { lock (Gate) return min + (max - min) * Mathf.Clamp01((float)(Rng.NextDouble() * 1.0000001)); }
        public static float value => Range(0f, 1f);
        public static void InitState(int seed) { lock (Gate) Rng = new System.Random(seed); }
    }
}
