// Stand-in for Unity's Random: only what the game's scripts call; a seeded System.Random.
namespace UnityEngine
{
    public static class Random
    {
        // Seeded differently each start, as in Unity; Host.Reset (the tests) makes it repeatable.
        static System.Random rng = new System.Random();

        public static float value => (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Quaternion rotation =>
            new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized;

        internal static void Reset(int seed = 12345) => rng = new System.Random(seed);
    }
}
