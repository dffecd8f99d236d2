// Stand-in for the Unity engine: Mathf, Unity's float math helpers (degrees helpers, clamped lerps, Perlin noise).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = 3.14159274f;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;

        /// <summary>The smallest positive float (as on Unity's desktop players).</summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static float Tan(float f)
        {
            return (float)Math.Tan(f);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Exp(float power)
        {
            return (float)Math.Exp(power);
        }

        public static float Ceil(float f)
        {
            return (float)Math.Ceiling(f);
        }

        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }

        /// <summary>Rounds half to even, like Unity (System.Math.Round).</summary>
        public static float Round(float f)
        {
            return (float)Math.Round(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        /// <summary>Rounds half to even, like Unity (System.Math.Round).</summary>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        /// <summary>1 for zero and positive values, -1 for negative values.</summary>
        public static float Sign(float f)
        {
            return f >= 0f ? 1f : -1f;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }

        /// <summary>Interpolates with t clamped to [0, 1].</summary>
        public static float Lerp(float from, float to, float t)
        {
            return from + (to - from) * Clamp01(t);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Sign(target - current) * maxDelta;
        }

        /// <summary>Equal within a relative tolerance of 1e-6 (or a few float epsilons near zero).</summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }

        /// <summary>Wraps t into [0, length).</summary>
        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0f, length);
        }

        /// <summary>The shortest signed difference from current to target, in degrees (-180, 180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f)
            {
                delta -= 360f;
            }
            return delta;
        }

        /// <summary>
        /// 2D gradient noise in [0, 1]: 0.5 at integer coordinates, smooth in between, repeating
        /// every 256 units.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            // The lattice hashes come from this stub's own shuffled table (s_Permutation), not
            // from Unity's, so the noise value at a given x and y differs from what Unity's
            // PerlinNoise returns for the same point.
            double fx = Math.Floor(x);
            double fy = Math.Floor(y);
            int xi = (int)(long)fx & 255;
            int yi = (int)(long)fy & 255;
            float xf = (float)(x - fx);
            float yf = (float)(y - fy);
            float u = Fade(xf);
            float v = Fade(yf);

            int[] p = s_Permutation;
            int aa = p[p[xi] + yi];
            int ab = p[p[xi] + yi + 1];
            int ba = p[p[xi + 1] + yi];
            int bb = p[p[xi + 1] + yi + 1];

            float x1 = LerpUnclamped(Gradient(aa, xf, yf), Gradient(ba, xf - 1f, yf), u);
            float x2 = LerpUnclamped(Gradient(ab, xf, yf - 1f), Gradient(bb, xf - 1f, yf - 1f), u);
            float n = LerpUnclamped(x1, x2, v);
            // The result is clamped into [0, 1] here; Unity's PerlinNoise can return values
            // slightly below 0 or slightly above 1.
            return Clamp01((n + 1f) * 0.5f);
        }

        private static readonly int[] s_Permutation = CreatePermutation();

        private static int[] CreatePermutation()
        {
            // A fixed shuffle of 0..255 (own linear congruential generator, so the noise never
            // depends on the runtime's random implementation), repeated twice.
            int[] perm = new int[256];
            for (int i = 0; i < 256; i++)
            {
                perm[i] = i;
            }
            uint state = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                state = state * 1664525u + 1013904223u;
                int j = (int)((state >> 8) % (uint)(i + 1));
                int t = perm[i];
                perm[i] = perm[j];
                perm[j] = t;
            }
            int[] p = new int[512];
            for (int i = 0; i < 512; i++)
            {
                p[i] = perm[i & 255];
            }
            return p;
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float LerpUnclamped(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        private static float Gradient(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }
}
