/* Part of the Unity engine stand-in: time simulated from the frames run by EngineLoop
 * (each frame lasts EngineLoop.FrameTime seconds, scaled by timeScale). */
namespace UnityEngine {
    public static class Time {
        internal static bool inFixedUpdate;
        internal static double timeD, unscaledD, fixedD; // accumulated in double so long runs do not drift

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        public static float deltaTime => inFixedUpdate ? fixedDeltaTime : EngineLoop.FrameTime * timeScale;
        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledD;
        public static float realtimeSinceStartup => (float)unscaledD;
        public static float fixedTime => (float)fixedD;
        public static int frameCount { get; internal set; }

        internal static void Advance() {
            timeD += (double)EngineLoop.FrameTime * timeScale;
            unscaledD += EngineLoop.FrameTime;
            frameCount++;
        }

        internal static void Reset() {
            timeScale = 1f; fixedDeltaTime = 0.02f;
            timeD = unscaledD = fixedD = 0;
            frameCount = 0;
        }
    }
}
