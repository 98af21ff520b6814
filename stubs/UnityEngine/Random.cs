// Stand-in for UnityEngine's Random: seedable; Range with ints excludes max, with floats includes it.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        public static float value
        {
            get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
        }

        public static float Range(float min, float max) { return min + value * (max - min); }

        public static int Range(int min, int max)
        {
            if (max > min) return rng.Next(min, max);
            if (max < min) return rng.Next(max + 1, min + 1);
            return min;
        }
    }
}
