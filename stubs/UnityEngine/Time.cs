// Stand-in for the Unity engine: Time, advanced by Host.Step.
using System;

namespace UnityEngine
{
    public static class Time
    {
        private const float DefaultFixedDeltaTime = 0.02f;

        private static float scaledDeltaTime;
        private static float timeScaleValue = 1f;

        /// <summary>Kept in double so long runs of small frames do not drift.</summary>
        internal static double timeAsDouble;
        internal static double unscaledTimeAsDouble;
        internal static double fixedAccumulator;

        /// <summary>While FixedUpdate and physics run, deltaTime reads fixedDeltaTime.</summary>
        internal static bool inFixedStep;

        public static float time => (float)timeAsDouble;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDeltaTime;

        public static float unscaledTime => (float)unscaledTimeAsDouble;

        public static float fixedDeltaTime { get; set; } = DefaultFixedDeltaTime;

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => timeScaleValue;
            set => timeScaleValue = Math.Max(0f, value);
        }

        /// <summary>
        /// Any dt is added whole, with no cap, unlike Unity, which limits deltaTime to
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            unscaledTimeAsDouble += dt;
            scaledDeltaTime = dt * timeScaleValue;
            timeAsDouble += scaledDeltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            timeAsDouble = 0;
            unscaledTimeAsDouble = 0;
            fixedAccumulator = 0;
            scaledDeltaTime = 0f;
            timeScaleValue = 1f;
            fixedDeltaTime = DefaultFixedDeltaTime;
            frameCount = 0;
            inFixedStep = false;
        }
    }
}
