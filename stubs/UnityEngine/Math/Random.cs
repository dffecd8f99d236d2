// Stand-in for the Unity engine: Random, Unity's static random numbers, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Generator = new System.Random();

        /// <summary>A random float in [0, 1].</summary>
        public static float value
        {
            get { return (float)s_Generator.NextDouble(); }
        }

        /// <summary>A random float between min and max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>
        /// A random int in [min, max): max is excluded; min when both are equal. When max is below
        /// min, a value in (max, min].
        /// </summary>
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return s_Generator.Next(min, max);
            }
            return s_Generator.Next(max + 1, min + 1);
        }

        /// <summary>A random point inside (or on) the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
