// Stand-in for Unity's QualitySettings, Screen, SystemInfo, Profiler, GL and Gizmos (UnityEngine): state holders for a desktop player with no GPU; memory figures come from the .NET runtime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering, screen, device and profiler settings as plain static state, with quality
    /// levels loaded from a fixed table and memory figures taken from the .NET runtime.
    /// </summary>
    public enum ShadowProjection
    {
        CloseFit = 0, StableFit = 1
    }

    public enum BlendWeights
    {
        OneBone = 1, TwoBones = 2, FourBones = 4
    }

    public enum AnisotropicFiltering
    {
        Disable = 0, Enable = 1, ForceEnable = 2
    }

    // Unity's six default levels; choosing a level loads that level's defaults, which scripts may then change.
    public sealed class QualitySettings : Object
    {
        static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int level;

        static QualitySettings()
        {
            Load(levelNames.Length - 1);
        }

        QualitySettings()
        {
        }

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        /// <summary>
        /// applyExpensiveChanges is ignored, so every level change reloads all settings from the
        /// fixed table at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            Load(Mathf.Clamp(index, 0, levelNames.Length - 1));
        }

        /// <summary>
        /// The per-level values are fixed in this stub, whereas Unity takes them from the project's
        /// quality settings.
        /// </summary>
        static void Load(int index)
        {
            level = index;
            pixelLightCount = new[] { 0, 0, 1, 2, 3, 4 }[index];
            shadowDistance = new[] { 15f, 20f, 20f, 40f, 70f, 150f }[index];
            shadowCascades = new[] { 1, 1, 1, 2, 2, 4 }[index];
            shadowProjection = ShadowProjection.StableFit;
            vSyncCount = index >= 3 ? 1 : 0;
            masterTextureLimit = index == 0 ? 1 : 0;
            lodBias = new[] { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f }[index];
            maximumLODLevel = 0;
            blendWeights = index == 0 ? BlendWeights.OneBone : index <= 3 ? BlendWeights.TwoBones : BlendWeights.FourBones;
            antiAliasing = index >= 4 ? 2 : 0;
            anisotropicFiltering = index <= 1 ? AnisotropicFiltering.Disable : index <= 3 ? AnisotropicFiltering.Enable : AnisotropicFiltering.ForceEnable;
        }

        public static int pixelLightCount { get; set; }
        public static float shadowDistance { get; set; }
        public static int shadowCascades { get; set; }
        public static ShadowProjection shadowProjection { get; set; }
        public static int vSyncCount { get; set; }
        public static int masterTextureLimit { get; set; }
        public static float lodBias { get; set; }
        public static int maximumLODLevel { get; set; }
        public static BlendWeights blendWeights { get; set; }
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3
    }

    // A windowed desktop player on a 1920x1080 60 Hz display.
    public static class Screen
    {
        static readonly int[,] modes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
        static int refresh = 60;

        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        // SleepTimeout.SystemSetting
        public static int sleepTimeout { get; set; } = -2;

        // The display's modes, smallest first, including the current window size.
        public static Resolution[] resolutions
        {
            get
            {
                List<Resolution> list = new List<Resolution>();
                for (int i = 0; i < modes.GetLength(0); i++)
                {
                    list.Add(new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 });
                }
                if (!list.Exists(r => r.width == width && r.height == height))
                {
                    list.Add(new Resolution { width = width, height = height, refreshRate = 60 });
                }
                list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
                return list.ToArray();
            }
        }

        // Full screen: the mode in use; windowed: the desktop mode.
        public static Resolution currentResolution
        {
            get
            {
                return fullScreen ? new Resolution { width = width, height = height, refreshRate = refresh } : new Resolution { width = 1920, height = 1080, refreshRate = 60 };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen, 0);
        }

        /// <summary>
        /// The change applies at once in this stub, while Unity applies a resolution change at the
        /// end of the current frame; width and height are raised to at least 1, and a refresh rate
        /// of 0 or less becomes 60.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
            refresh = preferredRefreshRate > 0 ? preferredRefreshRate : 60;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Returns a fixed name, unlike Unity, which reports the actual graphics device.
        /// </summary>
        public static string graphicsDeviceName
        {
            get { return "Stand-in GPU"; }
        }

        public static bool supportsShadows
        {
            get { return true; }
        }

        public static string deviceModel
        {
            get { return "Stand-in PC (" + Environment.ProcessorCount + " cores)"; }
        }
    }

    // Memory figures from the .NET runtime: the managed heap for Mono, the process working set for the engine.
    public static class Profiler
    {
        public static bool enabled { get; set; }

        static uint Clamp(long v)
        {
            return v < 0 ? 0u : v > uint.MaxValue ? uint.MaxValue : (uint)v;
        }

        public static uint usedHeapSize
        {
            get { return Clamp(Environment.WorkingSet); }
        }

        public static uint GetMonoUsedSize()
        {
            return Clamp(GC.GetTotalMemory(false));
        }

        public static uint GetMonoHeapSize()
        {
            return Clamp(Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false)));
        }

        public static uint GetTotalAllocatedMemory()
        {
            return Clamp(GC.GetTotalMemory(false));
        }

        public static uint GetTotalReservedMemory()
        {
            return Clamp(Math.Max(Environment.WorkingSet, GC.GetTotalMemory(false)));
        }

        public static uint GetTotalUnusedReservedMemory()
        {
            return GetTotalReservedMemory() - Math.Min(GetTotalReservedMemory(), GetTotalAllocatedMemory());
        }

        // An estimate from the object's data: texture pixels, mesh vertices and indices; 0 for anything else.
        public static int GetRuntimeMemorySize(Object o)
        {
            long size = 0;
            if (o is Texture2D)
            {
                Texture2D t = (Texture2D)o;
                size = (long)t.width * t.height * Texture.BitsPerPixel(t.format) / 8;
                if (t.mipmapCount > 1)
                {
                    size = size * 4 / 3;
                }
            }
            else if (o is Cubemap)
            {
                Cubemap c = (Cubemap)o;
                size = 6L * c.width * c.height * Texture.BitsPerPixel(c.format) / 8;
            }
            else if (o is RenderTexture)
            {
                RenderTexture r = (RenderTexture)o;
                size = (long)r.width * r.height * (4 + r.depth / 8);
            }
            else if (o is Mesh)
            {
                size = ((Mesh)o).ApproximateMemorySize();
            }
            return (int)Math.Min(size, int.MaxValue);
        }
    }

    public static class GL
    {
        internal static bool revertBackfacing;

        public static void SetRevertBackfacing(bool revertBackFaces)
        {
            revertBackfacing = revertBackFaces;
        }
    }

    // Gizmos are editor drawings; the calls do nothing but the color is kept.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing in this stub, whereas Unity draws the line in the Scene view when called
        /// from a gizmo callback.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }
    }
}
