// Stand-in for the Unity engine (not rebuilt here): Time, advanced a fixed 1/60 s per frame by EngineHost.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        internal static bool inFixedStep;
        internal static double m_Time, m_FixedTime;
        static float m_FixedDeltaTime = 0.02f;

        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float time { get { return inFixedStep ? (float)m_FixedTime : (float)m_Time; } }
        /// <summary>
        /// Fixed 1/60 s per frame here (0 on frame 0); Unity measures real frame time.
        /// </summary>
        public static float deltaTime { get { return inFixedStep ? m_FixedDeltaTime : (frameCount == 0 ? 0f : FrameStep); } }
        public static float fixedDeltaTime { get { return m_FixedDeltaTime; } set { m_FixedDeltaTime = value; } }

        internal static void Reset()
        {
            frameCount = 0; m_Time = 0; m_FixedTime = 0; m_FixedDeltaTime = 0.02f; inFixedStep = false;
        }
    }
}
