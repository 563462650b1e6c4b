// Stand-in for the Unity engine's Random: Unity's ranges over a System.Random.
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        // Setting it restarts the sequence; reading gives no stored seed back in this stand-in.
        public static int seed
        {
            get { return 0; }
            set { InitState(value); }
        }

        // 0..1, both ends included.
        public static float value
        {
            get { return s_Random.NextInt64(0, (1L << 24) + 1) / (float)(1 << 24); }
        }

        // min included, max included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min included, max excluded; min when the two are equal.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return s_Random.Next(min, max);
            return s_Random.Next(max + 1, min + 1);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                return onUnitSphere * Mathf.Pow(value, 1f / 3f);
            }
        }
    }
}
