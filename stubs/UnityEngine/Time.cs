// Stand-in for the Unity engine: Time, simulated by the host's frame loop (never the wall clock). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_fixedTime, s_realtime, s_levelLoadTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        internal static bool s_inFixed;
        static float s_timeScale = 1f;
        static float s_fixedDeltaTime = 0.02f;

        // fixedDeltaTime inside FixedUpdate and the physics step.
        public static float deltaTime => s_inFixed ? s_fixedDeltaTime : s_deltaTime;

        public static float fixedDeltaTime
        {
            get => s_fixedDeltaTime;
            set => s_fixedDeltaTime = Math.Max(0.0001f, value);
        }

        public static float time => (float)(s_inFixed ? s_fixedTime : s_time);

        public static float timeSinceLevelLoad => (float)Math.Max(0.0, (s_inFixed ? s_fixedTime : s_time) - s_levelLoadTime);

        public static float realtimeSinceStartup => (float)s_realtime;

        public static float unscaledDeltaTime => s_unscaledDeltaTime;

        public static int frameCount => s_frameCount;

        // 0 stops scaled time: deltaTime 0 and no fixed steps.
        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = Math.Max(0f, value);
        }

        internal static void Reset()
        {
            s_time = s_fixedTime = s_realtime = s_levelLoadTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_frameCount = 0;
            s_inFixed = false;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float unscaled)
        {
            s_frameCount++;
            s_unscaledDeltaTime = unscaled;
            s_realtime += unscaled;
            s_deltaTime = unscaled * s_timeScale;
            s_time += s_deltaTime;
        }

        // Moves fixed time on by one step when one is due.
        internal static bool NextFixedStep()
        {
            if (s_fixedTime + s_fixedDeltaTime > s_time + 1e-7) return false;
            s_fixedTime += s_fixedDeltaTime;
            return true;
        }
    }
}
