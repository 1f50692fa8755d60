/*
 * On a timed moon, the host stops the game clock from reaching its last hour by moving it back in
 * whole spawn-wave gaps. The total moved back is kept in shiftHours, and game hours plus
 * shiftHours give the true hour that the sky and ClockDisplay use. When true time reaches the
 * cycle length, the host steps back to 6 AM and the next morning starts. The host sends the shift
 * and the day number through ClockSync. A client takes a new shift when its own clock jumps back,
 * or after a short wait. On landing the deadline hold is started, and it is kept on every tick.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace EndlessDays
{
    // The game's clock stops at the moon's last hour. Shortly before that hour the clock is
    // moved back by whole spawn-wave gaps, so true time keeps running past midnight; once a
    // full cycle has passed, the day starts over at 6 AM.
    internal static class DayLoop
    {
        /// <summary>
        /// Used when the game's hour count is missing or outside 1 to 24; 18 hours runs the day
        /// from 6 AM to midnight.
        /// </summary>
        private const int DefaultNumberOfHours = 18;
        private const int HoursInADay = 24;
        /// <summary>
        /// Steps start a quarter hour before the last hour: with 18 hours, the game clock moves
        /// back from 17.75 hours (11:45 PM).
        /// </summary>
        private const float StepBeforeMidnightHours = 0.25f;
        private const int DefaultWaveGapHours = 2;
        /// <summary>
        /// A step counts as failed only if the clock ends up more than this far ahead of where it
        /// was expected.
        /// </summary>
        private const float StepToleranceHours = 0.25f;
        /// <summary>
        /// Counts failures in a row; any step that passes the check resets the count.
        /// </summary>
        private const int FailedStepsBeforePause = 2;
        private const float SlopeSampleSeconds = 10f;
        private const double SyncEverySeconds = 5d;
        /// <summary>
        /// Ordinary ticks move the clock forward, so a drop of more than half an hour on a client
        /// is read as a host step.
        /// </summary>
        private const float ClientJumpHours = 0.5f;
        private const double PendingShiftSeconds = 3d;

        private static bool onMoon;
        private static bool isHost;
        private static int numberOfHours;
        /// <summary>
        /// Game-time units per in-game hour: the day's total time divided by numberOfHours.
        /// </summary>
        private static float lengthOfHours;
        /// <summary>
        /// At least 1, so ShiftFor never divides by zero.
        /// </summary>
        private static int waveGapHours;
        /// <summary>
        /// Hours the game clock has been moved back this cycle; it returns to 0 each morning.
        /// </summary>
        private static int shiftHours;
        /// <summary>
        /// Starts at 1 on each landing and rises at each midnight crossing.
        /// </summary>
        private static int day;
        /// <summary>
        /// Previous tick's true hours, used to see when midnight is crossed.
        /// </summary>
        private static float lastTrueHours;
        private static bool paused;
        private static bool loggedUpdateError;

        // Host: what the spawn clock reads after each step; a step has failed
        // if the clock moved differently afterwards.
        private static float expectedGameHours = -1f;
        private static int failedSteps;

        private static float leaveTimeOnLanding;

        // Host: a requested skip, in hours after 6 AM, applied on the next tick.
        private static float pendingSkipHours = -1f;
        private static DateTime nextSyncUtc;
        private static bool syncBroken;

        // Client: the host's clock; a changed shift waits for the local clock to jump back.
        private static bool hostKnown;
        /// <summary>
        /// -1 means no shift is waiting.
        /// </summary>
        private static int pendingShiftHours = -1;
        private static DateTime pendingSinceUtc;
        private static float lastClientGameHours;

        /// <summary>
        /// Unlike Active, this stays true after a pause, so the true clock and sky are kept even
        /// when stepping has stopped.
        /// </summary>
        internal static bool ShowsTrueClock { get { return onMoon && (isHost || hostKnown); } }

        internal static bool Active { get { return onMoon && !paused && (isHost || hostKnown); } }

        internal static int ShiftHours { get { return shiftHours; } }

        internal static float LeaveTimeOnLanding { get { return leaveTimeOnLanding; } }

        internal static void TimeOfDayUpdatePostfix(object __instance)
        {
            if (__instance == null) return;
            RegisterSync();
            try
            {
                object round = GameAccess.StartOfRoundInstance.GetValue(null);
                if (round == null) return;
                if (!OnTimedMoon(round))
                {
                    // The state is dropped only after the ship has lifted off, so it survives
                    // while the ship is still landed but leaving.
                    if (onMoon && !(bool)GameAccess.ShipHasLanded.GetValue(round)) LeaveMoon();
                    return;
                }

                float total = (float)GameAccess.TotalTime.GetValue(__instance);
                // A zero total would make lengthOfHours zero and GameHours divide by it, so
                // nothing starts until the game sets it.
                if (total <= 0f) return;
                bool server = (bool)GameAccess.IsServer.GetValue(__instance, null);
                // Only the host's setting is checked here. A host with it off never sends its
                // clock, so its clients never become hostKnown.
                if (server && !Plugin.BoundConfig.Enabled.Value) return;
                object level = GameAccess.CurrentLevel.GetValue(round);
                // Runs once per landing; later ticks skip it because onMoon stays set.
                if (!onMoon) EnterMoon(__instance, server, total);

                if (isHost) HostTick(__instance, level);
                else ClientTick(__instance);
                Deadline.Hold(__instance);

                if (ShowsTrueClock)
                {
                    // The sky gets true hours, so it keeps turning while the game clock is held
                    // back.
                    SkyCycle.Apply(__instance, GameHours(__instance) + shiftHours,
                        StepHour, CycleHours);
                }
                else
                {
                    SkyCycle.Clear();
                }
            }
            catch (Exception e)
            {
                // Only the first error is logged; the flag is never cleared.
                if (!loggedUpdateError)
                {
                    loggedUpdateError = true;
                    Plugin.Logger.LogError("Day cycle error: " + e);
                }
            }
        }

        /// <summary>
        /// When the game lacks the InShipPhase or PlanetHasTime members, those checks are skipped
        /// rather than failing.
        /// </summary>
        private static bool OnTimedMoon(object round)
        {
            if (!(bool)GameAccess.ShipHasLanded.GetValue(round)
                || (bool)GameAccess.ShipIsLeaving.GetValue(round)) return false;
            if (GameAccess.InShipPhase != null && (bool)GameAccess.InShipPhase.GetValue(round)) return false;
            object level = GameAccess.CurrentLevel.GetValue(round);
            return level != null
                   && (GameAccess.PlanetHasTime == null || (bool)GameAccess.PlanetHasTime.GetValue(level));
        }

        private static void EnterMoon(object tod, bool server, float total)
        {
            onMoon = true;
            isHost = server;
            numberOfHours = DefaultNumberOfHours;
            if (GameAccess.NumberOfHours != null)
            {
                int n = (int)GameAccess.NumberOfHours.GetValue(tod);
                if (n > 0 && n <= HoursInADay) numberOfHours = n;
            }
            lengthOfHours = total / numberOfHours;
            object rm = GameAccess.RoundManagerInstance == null
                ? null : GameAccess.RoundManagerInstance.GetValue(null);
            waveGapHours = rm == null || GameAccess.HoursBetweenSpawnWaves == null
                ? DefaultWaveGapHours
                : Math.Max(1, (int)GameAccess.HoursBetweenSpawnWaves.GetValue(rm));
            // A client that already holds the host's clock keeps its shift and day.
            if (server || !hostKnown)
            {
                // A joiner waits for the host's clock before showing anything.
                shiftHours = 0;
                day = 1;
            }
            // Starting from the current true time keeps CheckMidnight from counting a crossing on
            // the first tick.
            lastTrueHours = GameHours(tod) + shiftHours;
            lastClientGameHours = GameHours(tod);
            pendingShiftHours = -1;
            paused = false;
            failedSteps = 0;
            expectedGameHours = -1f;
            leaveTimeOnLanding = GameAccess.ShipLeaveAutomaticallyTime == null
                ? float.MaxValue
                : (float)GameAccess.ShipLeaveAutomaticallyTime.GetValue(tod);
            pendingSkipHours = -1f;
            // Forces a send on the first host tick.
            nextSyncUtc = DateTime.MinValue;
            Deadline.StartStay(tod);
        }

        private static void LeaveMoon()
        {
            onMoon = false;
            SkyCycle.Clear();
            // The next landing then waits for a fresh host message.
            hostKnown = false;
            pendingSkipHours = -1f;
        }

        private static void HostTick(object tod, object level)
        {
            float gameHours = GameHours(tod);
            // Checks the previous tick's step before anything new is moved.
            CheckLastStep(tod, gameHours);
            float trueHours = gameHours + shiftHours;
            CheckMidnight(lastTrueHours, trueHours);

            if (!paused)
            {
                // With shift 8 and the game clock at 16 hours, true time is 24. Stepping back 16
                // hours puts the game clock at 0 (6 AM) and the shift at 0.
                if (trueHours >= CycleHours)
                {
                    StepBack(tod, level, CycleHours - shiftHours);
                    shiftHours = 0;
                    trueHours -= CycleHours;
                    Plugin.Logger.LogInfo("Morning of day " + day + " on this moon.");
                    if (Plugin.BoundConfig.WipeMonstersEachMorning.Value) MonsterReset.Wipe();
                    else if (Plugin.BoundConfig.FreshSpawnsEachMorning.Value) MonsterReset.FreshBudget();
                }
                else
                {
                    // At true hour 17.8 with a 2-hour gap, ShiftFor gives 2, so the game clock
                    // goes from 17.8 to 15.8. Within a cycle the shift only grows.
                    int wanted = ShiftFor(trueHours);
                    if (wanted > shiftHours)
                    {
                        StepBack(tod, level, wanted - shiftHours);
                        shiftHours = wanted;
                    }
                }

                // A requested skip moves the clock forward, stepping back first where needed.
                if (pendingSkipHours >= 0f)
                {
                    float target = pendingSkipHours;
                    pendingSkipHours = -1f;
                    float wasTrueHours = trueHours;
                    JumpForward(tod, level, trueHours, target);
                    trueHours = GameHours(tod) + shiftHours;
                    CheckMidnight(wasTrueHours, trueHours);
                }
            }
            // Updated even while paused, so a later midnight check starts from this tick.
            lastTrueHours = trueHours;

            if (DateTime.UtcNow >= nextSyncUtc) SendClock();
        }

        /// <summary>
        /// At least a full day: 18 hours with 2-hour gaps gives 24, while 23 hours with 2-hour gaps
        /// gives 25.
        /// </summary>
        private static int CycleHours { get { return Math.Max(HoursInADay, numberOfHours + waveGapHours); } }

        private static float StepHour { get { return numberOfHours - StepBeforeMidnightHours; } }

        private static int ShiftFor(float trueHours)
        {
            if (trueHours < StepHour) return 0;
            // At true hour 19.8 with 18 hours and a 2-hour gap: floor(2.05 / 2) + 1 = 2, so the
            // shift is 4 and the game clock reads 15.8.
            return waveGapHours * ((int)Math.Floor((trueHours - StepHour) / waveGapHours) + 1);
        }

        private static float GameHours(object tod)
        {
            return (float)GameAccess.CurrentDayTime.GetValue(tod) / lengthOfHours;
        }

        private static void CheckLastStep(object tod, float gameHours)
        {
            // -1 means there is no step to check.
            if (expectedGameHours < 0f) return;
            float expected = expectedGameHours;
            expectedGameHours = -1f;
            // After a 2-hour step from 17.8, the check expects 15.8, so any reading above 16.05
            // counts as a failure.
            if (gameHours > expected + StepToleranceHours)
            {
                Plugin.Logger.LogWarning("The clock did not move back.");
                if (++failedSteps >= FailedStepsBeforePause)
                {
                    paused = true;
                    Plugin.Logger.LogError(
                        "The clock won't move back; the ship leaves at midnight on this moon.");
                }
            }
            else failedSteps = 0;
        }

        // While the day loops, the leaving alert is marked as already called for the
        // patched call and unmarked afterwards.
        internal static void HideWarningPrefix(object __instance, out bool __state)
        {
            // __state is true only when this call set the flag. The postfix then clears only what
            // the prefix set, and leaves a flag the game had set itself.
            __state = Active && !(bool)GameAccess.ShipLeavingAlertCalled.GetValue(__instance);
            if (__state) GameAccess.ShipLeavingAlertCalled.SetValue(__instance, true);
        }

        internal static void HideWarningPostfix(object __instance, bool __state)
        {
            if (__state) GameAccess.ShipLeavingAlertCalled.SetValue(__instance, false);
        }

        // Moves the clock back and the spawn plan with it.
        private static void StepBack(object tod, object level, int hours)
        {
            if (hours <= 0) return;
            float expected = GameHours(tod);
            // If the move fails, the spawn plan is left alone but expectedGameHours is still set.
            // The next CheckLastStep then sees that the clock stayed ahead.
            if (MoveClock(tod, level, -hours * lengthOfHours)) SpawnPlan.ShiftBack(hours, lengthOfHours);
            expectedGameHours = expected - hours;
            // Forces the new shift out on the next host tick.
            nextSyncUtc = DateTime.MinValue;
        }

        private static void JumpForward(object tod, object level, float trueHours, float target)
        {
            // A target at or before now means the next morning. The clock is run to the cycle's
            // end, and the target is queued again for the tick after the rollover.
            if (target <= trueHours)
            {
                pendingSkipHours = target;
                target = CycleHours;
            }
            // With 18 hours and a 2-hour gap, a target of 24 asks for a shift of 8 and the cap is
            // also 8, so the game clock lands at 16 hours.
            int wanted = Math.Min(ShiftFor(target), ShiftFor(CycleHours - 0.01f));
            if (wanted > shiftHours)
            {
                StepBack(tod, level, wanted - shiftHours);
                shiftHours = wanted;
                // Refreshed after the step back, so the forward move is measured from the moved
                // clock.
                trueHours = GameHours(tod) + shiftHours;
            }
            MoveClock(tod, level, (target - trueHours) * lengthOfHours);
            // A forward move is not checked by CheckLastStep.
            expectedGameHours = -1f;
        }

        // Moves the global time so the planet time changes by the given seconds, using the
        // clock's slope at that moment, then writes the fields derived from it.
        // Returns whether the move went through.
        private static bool MoveClock(object tod, object level, float planetSeconds)
        {
            try
            {
                float slope = MeasureSlope(tod, level);
                if (slope <= 0f) return false;
                float global = (float)GameAccess.GlobalTime.GetValue(tod);
                // Converts the planet-time change into global time through the slope: with a slope
                // of 0.5, moving planet time back 100 units moves global time back 200.
                GameAccess.GlobalTime.SetValue(tod, global + planetSeconds / slope);
                float planet = (float)GameAccess.CalculatePlanetTime.Invoke(tod, new object[] { level });
                float total = (float)GameAccess.TotalTime.GetValue(tod);
                // The derived fields are written from the recalculated planet time, so they agree
                // with the moved global time.
                GameAccess.CurrentDayTime.SetValue(tod, planet);
                GameAccess.NormalizedTime?.SetValue(tod, planet / total);
                GameAccess.Hour?.SetValue(tod, (int)(planet / lengthOfHours));
                GameAccess.NextTimeSync?.SetValue(tod, 0f);
                return true;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning("Moving the clock failed: " + e.Message);
                return false;
            }
        }

        private static float MeasureSlope(object tod, object level)
        {
            if (level == null) return -1f;
            object[] args = { level };
            float now = (float)GameAccess.GlobalTime.GetValue(tod);
            float planetNow = (float)GameAccess.CalculatePlanetTime.Invoke(tod, args);
            // Global time is sampled 10 seconds ahead and then put back, so the measurement leaves
            // the clock where it was.
            GameAccess.GlobalTime.SetValue(tod, now + SlopeSampleSeconds);
            float planetLater = (float)GameAccess.CalculatePlanetTime.Invoke(tod, args);
            GameAccess.GlobalTime.SetValue(tod, now);
            float slope = (planetLater - planetNow) / SlopeSampleSeconds;
            // A slope too flat to move the clock by is returned as -1, which MoveClock treats as a
            // failed move.
            return slope > 0.0001f ? slope : -1f;
        }

        private static void CheckMidnight(float fromTrueHours, float toTrueHours)
        {
            // With 18 hours, going from 17.9 to 18.1 true hours counts one new day. Times past 18
            // count again only after the morning rollover.
            if (fromTrueHours < numberOfHours && toTrueHours >= numberOfHours) StartNewDay();
        }

        private static void StartNewDay()
        {
            day++;
            Plugin.Logger.LogInfo("Midnight: day " + day + " on this moon.");
            ShowNewDay(day);
            nextSyncUtc = DateTime.MinValue;
        }

        // Tried every tick until the network is running; a failure turns syncing off.
        private static void RegisterSync()
        {
            if (syncBroken) return;
            try { ClockSync.Register(); }
            catch (Exception e)
            {
                syncBroken = true;
                Plugin.Logger.LogWarning("Could not listen for the host's clock: " + e.Message);
            }
        }

        private static void SendClock()
        {
            // Repeated every few seconds so players who finish joining later still get it.
            nextSyncUtc = DateTime.UtcNow.AddSeconds(SyncEverySeconds);
            if (syncBroken) return;
            try { ClockSync.Send(shiftHours, day); }
            catch (Exception e)
            {
                syncBroken = true;
                Plugin.Logger.LogWarning("Could not send the clock to other players: " + e.Message);
            }
        }

        internal static void SkipTo(float hoursAfterSix)
        {
            // A paused host cannot skip either.
            if (!onMoon || !isHost || paused)
            {
                NewDayPopup.Tip("Endless Days", "Only the host can skip time, on a moon.");
                return;
            }
            // Only queued here; HostTick applies it on its next tick, unless the loop is paused.
            pendingSkipHours = hoursAfterSix;
        }

        internal static void HostClockReceived(int hostShiftHours, int hostDay)
        {
            if (isHost) return;
            // The popup appears only when the day rises after the first message, so a joiner sees
            // no popup for the day it arrives in.
            bool newDay = hostKnown && hostDay > day;
            day = hostDay;
            if (!hostKnown)
            {
                shiftHours = hostShiftHours;
                hostKnown = true;
            }
            else if (hostShiftHours != shiftHours)
            {
                // A changed shift waits for the local clock's jump, so the shift and the clock
                // change together.
                pendingShiftHours = hostShiftHours;
                pendingSinceUtc = DateTime.UtcNow;
            }
            else pendingShiftHours = -1;
            if (newDay) ShowNewDay(day);
        }

        private static void ClientTick(object tod)
        {
            float gameHours = GameHours(tod);
            float drop = lastClientGameHours - gameHours;
            lastClientGameHours = gameHours;
            if (!hostKnown) return;

            // A backward jump of the local clock is the host's step arriving: the host's
            // shift comes with it.
            if (drop > ClientJumpHours)
            {
                // With no pending value, the drop is rounded into the shift: shift 8 and a 16-hour
                // drop give 24 mod 24 = 0, which is the morning rollover.
                shiftHours = pendingShiftHours >= 0
                    ? pendingShiftHours
                    : (shiftHours + (int)Math.Round(drop)) % CycleHours;
                pendingShiftHours = -1;
                return;
            }
            // If no jump has been seen after three seconds, the host's shift is taken anyway.
            if (pendingShiftHours >= 0 && (DateTime.UtcNow - pendingSinceUtc).TotalSeconds > PendingShiftSeconds)
            {
                shiftHours = pendingShiftHours;
                pendingShiftHours = -1;
            }
        }

        private static void ShowNewDay(int newDay)
        {
            // Follows each player's own setting.
            if (Plugin.BoundConfig.ShowNewDayMessage.Value) NewDayPopup.Show(newDay);
        }
    }
}
