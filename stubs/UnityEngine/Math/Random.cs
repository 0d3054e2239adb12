// Stand-in for Unity's Random (UnityEngine): plain real math, only the members the game uses.
using System;

namespace UnityEngine
{
    // Xorshift128 seeded like Unity's; one process-wide state.
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        // As in Unity, reading gives the first state word (it changes as numbers are drawn);
        // writing reseeds the generator.
        public static int seed
        {
            get { return (int)s0; }
            set { InitState(value); }
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = (s3 ^ (s3 >> 19)) ^ (t ^ (t >> 8));
            return s3;
        }

        // Inclusive [0,1].
        public static float value { get { return (NextUInt() & 0x007FFFFFu) * (1f / 8388607f); } }

        public static float Range(float min, float max)
        {
            float t = value;
            return min + (max - min) * t;
        }

        // Max is exclusive; when min > max the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)(min + (long)(NextUInt() % (uint)((long)max - min)));
            }
            if (min > max)
            {
                return (int)(min - (long)(NextUInt() % (uint)((long)min - max)));
            }
            return min;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float theta = Range(0f, 2f * Mathf.PI);
                float radius = (float)Math.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(theta), radius * (float)Math.Sin(theta));
            }
        }

    }
}
