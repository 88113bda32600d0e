// Stand-in for the Unity engine: Time, the game clock; the frame runner (Frames) advances it.
// The clock is kept in double precision so many small steps add up exactly enough.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;

        public static float time { get { return (float)s_time; } }
        private static float s_delta;
        public static float unscaledTime { get { return (float)s_time; } }
        public static float deltaTime { get { return s_delta; } }
        public static float unscaledDeltaTime { get { return s_delta; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            s_delta = dt;
            s_time += dt;
        }
    }
}
