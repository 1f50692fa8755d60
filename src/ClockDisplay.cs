using System;
using System.Reflection;

namespace EndlessDays
{
    // The wall clock and the sky must agree: on a timed moon the clock reads the true time,
    // which carries on past midnight while the sky turns over once. Day two is labelled
    // with its actual hours, not with day one's 6 AM to 11:59 PM again.
    internal static class ClockDisplay
    {
        private const int DayStartMinutes = 360;
        private const int MinutesInADay = 24 * 60;
        internal static bool SetClockPrefix(object __instance, float timeNormalized,
            float numberOfHours, bool createNewLine)
        {
            // With no true clock to show, or no clock text field, returning true lets the game
            // write its own clock text.
            if (!DayLoop.ShowsTrueClock || GameAccess.ClockNumber == null) return true;
            try
            {
                object text = GameAccess.ClockNumber.GetValue(__instance);
                PropertyInfo p = text?.GetType().GetProperty("text");
                if (p == null) return true;
                p.SetValue(text, Format(timeNormalized, numberOfHours, createNewLine), null);
                // Returning false skips the game's own method, so the text written here is the one
                // that stays.
                return false;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogDebug("Clock text failed: " + e.Message);
                return true;
            }
        }

        internal static bool GetClockTimeFormattedPrefix(float timeNormalized, float numberOfHours,
            bool createNewLine, ref string __result)
        {
            if (!DayLoop.ShowsTrueClock) return true;
            __result = Format(timeNormalized, numberOfHours, createNewLine);
            return false;
        }

        private static string Format(float timeNormalized, float numberOfHours, bool createNewLine)
        {
            // The first hour of the day is 6 AM, and the shift adds the hours the clock was moved
            // back. With 18 hours, a normalized time of 0.5 and a shift of 2, the clock is 11
            // hours past 6 AM: 660 + 360 = 1020 minutes, shown as 5:00 PM. A true time of 18 hours
            // gives 1440, which wraps to 12:00 AM.
            int minutes = ((int)((timeNormalized * numberOfHours + DayLoop.ShiftHours) * 60)
                           + DayStartMinutes) % MinutesInADay;
            // C#'s % keeps the sign of the dividend, so a negative sum stays negative; this brings
            // it back into 0 to 1439.
            if (minutes < 0) minutes += MinutesInADay;
            int hour = minutes / 60;
            // Hours 0 and 12 both read as 12.
            int hour12 = hour % 12 == 0 ? 12 : hour % 12;
            string ampm = hour < 12 ? "AM" : "PM";
            return string.Format("{0}:{1:00}", hour12, minutes % 60)
                   + (createNewLine ? "\n" : " ") + ampm;
        }
    }
}
