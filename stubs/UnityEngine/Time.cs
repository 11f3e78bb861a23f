// Stand-in for Unity's Time (UnityEngine): simulated clock, one frame = 1/60 s scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static double fixedAccumulator;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Defaults to one frame here, whereas Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = Engine.FrameDuration;
        public static double timeAsDouble { get; private set; }
        public static double unscaledTimeAsDouble { get; private set; }

        internal static void BeginFrame()
        {
            unscaledDeltaTime = Engine.FrameDuration;
            deltaTime = Engine.FrameDuration * scale;
            timeAsDouble += deltaTime;
            unscaledTimeAsDouble += unscaledDeltaTime;
        }

        internal static void ResetClock()
        {
            scale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            timeAsDouble = unscaledTimeAsDouble = 0;
            fixedAccumulator = 0;
            fixedDeltaTime = Engine.FrameDuration;
        }
    }
}
