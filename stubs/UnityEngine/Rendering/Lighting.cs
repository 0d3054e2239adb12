// Stand-in for Unity's lights, lightmaps, light probes and render settings (UnityEngine): state holders; nothing is lit.
using System;

namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0, Directional = 1, Point = 2
    }

    public enum LightShadows
    {
        None = 0, Hard = 1, Soft = 2
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
        public Texture2D lightmapNear { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] maps = new LightmapData[0];

        // Copied in and out, entries too, as in Unity (changing an entry later needs a new assignment).
        public static LightmapData[] lightmaps
        {
            get { return Copy(maps); }
            set { maps = value != null ? Copy(value) : new LightmapData[0]; }
        }

        static LightmapData[] Copy(LightmapData[] src)
        {
            LightmapData[] r = new LightmapData[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                r[i] = new LightmapData();
                if (src[i] != null)
                {
                    r[i].lightmapFar = src[i].lightmapFar;
                    r[i].lightmapNear = src[i].lightmapNear;
                }
            }
            return r;
        }

        public static LightProbes lightProbes { get; set; }
    }

    public sealed class LightProbes : Object
    {
        Vector3[] probePositions = new Vector3[0];

        internal LightProbes()
        {
        }

        /// <summary>
        /// Always zero here, since no probe positions are ever filled in; Unity gives the number of
        /// baked probes.
        /// </summary>
        public int count
        {
            get { return probePositions.Length; }
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
