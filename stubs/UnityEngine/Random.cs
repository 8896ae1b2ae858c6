// Stand-in for the Unity engine: UnityEngine.Random over System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        // The same seed gives the same sequence.
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // max is excluded; Range(a, a) gives a.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return generator.Next(minInclusive, maxExclusive);
        }
    }
}
