// Stand-in for Unity's engine API: Time (real time from a stopwatch; timeScale scales time and deltaTime).
namespace UnityEngine
{
    public static class Time
    {
        static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static double lastReal;
        static float levelStart;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        const float maximumDeltaTime = 1f / 3; // Unity's default: a long frame (a scene load) counts at most this much
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelStart; } }

        internal static void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            unscaledDeltaTime = (float)(now - lastReal);
            lastReal = now;
            deltaTime = System.Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() { levelStart = time; }
    }
}
