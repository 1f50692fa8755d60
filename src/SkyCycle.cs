using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EndlessDays
{
    // While DayLoop holds the game's clock back, the game's sky would turn back to evening at
    // every step; instead it stays on the last frame of the night with the sun's lights off, and
    // the game's own sky comes back in the morning.
    internal static class SkyCycle
    {
        /// <summary>
        /// The game writes Clamp(normalizedTimeOfDay, 0, 0.99) to the sun animator each frame, so
        /// 0.99 is its last sky frame.
        /// </summary>
        private const float LastSkyFrame = 0.99f;
        private const string SkyParameter = "timeOfDay";

        private static readonly List<Light> switchedOff = new List<Light>();

        internal static void Apply(object tod, float trueHours, float stepHour, float cycleHours)
        {
            if (GameAccess.SunAnimator == null) return;
            // Outside the held-back part of the cycle the game's own sky is right.
            if (trueHours < stepHour || trueHours >= cycleHours)
            {
                Clear();
                return;
            }
            (GameAccess.SunAnimator.GetValue(tod) as Animator)?.SetFloat(SkyParameter, LastSkyFrame);
            SwitchOff(tod, GameAccess.SunDirect);
            SwitchOff(tod, GameAccess.SunIndirect);
        }

        // Switches back on only the lights that Apply switched off.
        internal static void Clear()
        {
            foreach (Light light in switchedOff) light.enabled = true;
            switchedOff.Clear();
        }

        private static void SwitchOff(object tod, FieldInfo field)
        {
            if (field?.GetValue(tod) is Light light && light.enabled)
            {
                light.enabled = false;
                switchedOff.Add(light);
            }
        }
    }
}
