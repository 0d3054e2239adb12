// Stand-in for Unity's Time (UnityEngine): time simulated by the frame loop, scaled and unscaled.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledTime, unscaled, dt, unscaledDt, fixedT, scale = 1f, levelLoadTime, smoothDt;
        static int frames, lastPacedFrame = -2;
        static readonly Stopwatch wall = Stopwatch.StartNew();
        static double wallOffset;

        public static float time { get { return EngineLoop.InFixedUpdate ? fixedT : scaledTime; } }
        public static float deltaTime { get { return EngineLoop.InFixedUpdate ? fixedDeltaTime : dt; } }
        public static float unscaledTime { get { return unscaled; } }
        public static float unscaledDeltaTime { get { return unscaledDt; } }
        /// <summary>
        /// Gives the simulated unscaled clock, which moves only in BeginFrame. In Unity this reads
        /// real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaled; } }
        public static float fixedTime { get { return fixedT; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float smoothDeltaTime { get { return smoothDt; } }
        public static int frameCount { get { return frames; } }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame(float frameDuration)
        {
            frames++;
            unscaledDt = frameDuration;
            unscaled += frameDuration;
            dt = Mathf.Min(frameDuration, maximumDeltaTime) * scale;
            scaledTime += dt;
            smoothDt = smoothDt == 0f ? dt : Mathf.Lerp(smoothDt, dt, 0.2f);
        }

        internal static void AdvanceFixed()
        {
            fixedT += fixedDeltaTime;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = scaledTime;
        }

        // Waits until the wall clock has caught up with the simulated clock (used while network requests are in flight); pacing
        // that starts again after frames run freely starts from the present.
        internal static void PaceRealTime()
        {
            if (lastPacedFrame != frames)
            {
                wallOffset = wall.Elapsed.TotalSeconds - unscaled;
            }
            lastPacedFrame = frames + 1;
            double ahead = unscaled - (wall.Elapsed.TotalSeconds - wallOffset);
            if (ahead > 0)
            {
                System.Threading.Thread.Sleep((int)(ahead * 1000) + 1);
            }
            else if (ahead < -0.5)
            {
                wallOffset = wall.Elapsed.TotalSeconds - unscaled;
            }
        }

        internal static void ResetClock()
        {
            scaledTime = unscaled = dt = unscaledDt = fixedT = levelLoadTime = smoothDt = 0f;
            frames = 0;
            lastPacedFrame = -2;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            wallOffset = wall.Elapsed.TotalSeconds;
        }
    }
}
