/*
 * Keeps the quota deadline from running down during a looping stay. On landing it records the
 * deadline minus the time left until the end of the day. While the loop is active, each tick
 * raises the deadline back to that value. When the day passes, it is written once more as that
 * value plus the time still left. The other methods rename days to jobs on the deadline monitor,
 * the halt tip and the days-left texts when OneJobPerLanding is on.
 */
using System;
using System.Reflection;

namespace EndlessDays
{
    // A normal landing costs one job however long it lasts. While the day loops, the
    // deadline is held at what it will be after this job, and the deadline texts say jobs.
    internal static class Deadline
    {
        private static bool holding;
        private static float afterThisJob;
        private const string HaltDays = "0 days left to meet the quota";

        internal static void StartStay(object tod)
        {
            holding = false;
            // When the setting is off or the game lacks the needed fields, holding stays false and
            // the other deadline steps do nothing.
            if (!Plugin.BoundConfig.OneJobPerLanding.Value || !GameAccess.CanHoldDeadline) return;
            float inJob = (float)GameAccess.TimeUntilDeadline.GetValue(tod);
            float toMidnight = (float)GameAccess.GlobalTimeAtEndOfDay.GetValue(tod)
                               - (float)GameAccess.GlobalTime.GetValue(tod);
            // With 3000 until the deadline and 900 left to the end of day, the held value is 2100.
            afterThisJob = inJob - Math.Max(0f, toMidnight);
            holding = true;
        }

        // Keeps the deadline from dropping below its value after this job.
        internal static void Hold(object tod)
        {
            // It only ever raises the value, and only while the loop is active, so a paused loop
            // lets the deadline run down.
            if (holding && DayLoop.Active
                && (float)GameAccess.TimeUntilDeadline.GetValue(tod) < afterThisJob)
                GameAccess.TimeUntilDeadline.SetValue(tod, afterThisJob);
        }

        internal static void PassTimeToNextDayPrefix()
        {
            if (!holding) return;
            // Cleared first, so this rewrite happens once per stay.
            holding = false;
            object tod = GameAccess.TimeOfDayInstance?.GetValue(null);
            if (tod == null) return;
            // The value after this job plus the time still left until midnight.
            float toMidnight = (float)GameAccess.GlobalTimeAtEndOfDay.GetValue(tod)
                               - (float)GameAccess.GlobalTime.GetValue(tod);
            GameAccess.TimeUntilDeadline.SetValue(tod, afterThisJob + Math.Max(0f, toMidnight));
        }

        internal static void MonitorPostfix()
        {
            if (!Plugin.BoundConfig.OneJobPerLanding.Value) return;
            object round = GameAccess.StartOfRoundInstance.GetValue(null);
            string text = GameAccess.GetText(round, GameAccess.DeadlineMonitorText);
            if (text != null && text.EndsWith(" Days", StringComparison.Ordinal))
                GameAccess.SetText(round, GameAccess.DeadlineMonitorText,
                    text.Substring(0, text.Length - 4) + "Jobs");
        }

        internal static void HaltTipPrefix(ref string bodyText)
        {
            if (Plugin.BoundConfig.OneJobPerLanding.Value && bodyText != null
                && bodyText.Contains(HaltDays))
            {
                // Only this exact phrase is replaced; other halt tip text is left as it is.
                bodyText = bodyText.Replace(HaltDays, "0 jobs left to meet the quota");
            }
        }

        internal static void DaysLeftPostfix()
        {
            if (!Plugin.BoundConfig.OneJobPerLanding.Value) return;
            object hud = GameAccess.HudInstance?.GetValue(null);
            foreach (FieldInfo text in GameAccess.DaysLeftTexts)
            {
                string value = GameAccess.GetText(hud, text);
                if (value != null)
                    GameAccess.SetText(hud, text, value.Replace("Days Left", "Jobs Left")
                        .Replace("Day Left", "Job Left"));
            }
        }
    }
}
