// Stand-in for UnityEngine's Random: value, and Range with floats (max included).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static float value
        {
            get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
        }

        public static float Range(float min, float max) { return min + value * (max - min); }
    }
}
