// Stand-in of Unity (core: Time): not the real engine; only what src/ uses.
using System;

namespace UnityEngine
{
    /// <summary>Simulated, deterministic time advanced by EngineLoop.Step.</summary>
    public static class Time
    {
        internal static double timeValue, unscaledValue, realtimeValue;
        static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        public static float time => (float)timeValue;
        public static float unscaledTime => (float)unscaledValue;
        public static float realtimeSinceStartup => (float)realtimeValue;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            // deltaTime is never capped here, whereas Unity limits it to Time.maximumDeltaTime.
            deltaTime = step * scale;
            timeValue += deltaTime;
            unscaledValue += step;
            // Real time follows the simulated step, unlike Unity's wall-clock value.
            realtimeValue += step;
        }

        internal static void Reset()
        {
            timeValue = unscaledValue = realtimeValue = 0;
            scale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
