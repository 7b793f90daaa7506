// Stand-in for Unity's Time: a simulated clock advanced by the host, 1/60 s of real time a frame.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// fixedDeltaTime is a constant here, while Unity lets scripts set it.
        /// </summary>
        internal const float FrameStep = 1f / 60f, fixedDeltaTime = 0.02f;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : unscaledDeltaTime * timeScale;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            unscaledTime += FrameStep;
            time += FrameStep * timeScale;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
