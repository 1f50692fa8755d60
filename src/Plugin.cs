/*
 * Starts the mod: Awake stores the log source and the bound settings in static fields that the
 * patch classes share, asks GameAccess.Resolve to find the game's methods, and stops with an error
 * if that fails. Otherwise one Harmony instance hooks each method that was found, pairing it with
 * a prefix or postfix that Patch looks up by name on DayLoop, LeaveVote, Deadline, ClockDisplay or
 * ChatCommand. From then on the patches run inside the game's own calls, so both statics must be
 * set before the first Patch call.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace EndlessDays
{
    // The start: BepInEx creates this class and calls Awake, which binds the settings, finds the
    // game's members and patches each one that was found.
    [BepInPlugin("EndlessDays", "Endless Days", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The new keyword hides BaseUnityPlugin's instance Logger with a static one, which
        /// Harmony's static patch methods can reach without a plugin instance.
        /// </summary>
        internal static new ManualLogSource Logger;
        internal static PluginConfig BoundConfig;

        private void Awake()
        {
            Logger = base.Logger;
            BoundConfig = new PluginConfig(Config);
            // On failure Awake returns before a Harmony instance exists, so no method is patched
            // and the game keeps its own behaviour.
            if (!GameAccess.Resolve())
            {
                Logger.LogError("The game's clock was not found; Endless Days patches nothing.");
                return;
            }
            Harmony harmony = new Harmony("EndlessDays");
            // Only a postfix is given, so the patch runs after each call of the game's method and
            // the method itself still runs.
            Patch(harmony, GameAccess.TimeOfDayUpdate, typeof(DayLoop), null, "TimeOfDayUpdatePostfix");
            // Both patches read the alert flag, so they need it resolved.
            if (GameAccess.ShipLeavingAlertCalled != null)
                Patch(harmony, GameAccess.TimeOfDayEvents, typeof(DayLoop), "HideWarningPrefix", "HideWarningPostfix");
            Patch(harmony, GameAccess.SetShipLeaveEarlyClientRpc, typeof(LeaveVote), null, "VotePassedPostfix");
            Patch(harmony, GameAccess.ReadDialogue, typeof(LeaveVote), "ReadDialoguePrefix", null);
            Patch(harmony, GameAccess.UpdateProfitQuotaCurrentTime, typeof(Deadline), null, "MonitorPostfix");
            Patch(harmony, GameAccess.PassTimeToNextDay, typeof(Deadline), "PassTimeToNextDayPrefix", null);
            Patch(harmony, GameAccess.DisplayTip, typeof(Deadline), "HaltTipPrefix", null);
            Patch(harmony, GameAccess.DisplayDaysLeft, typeof(Deadline), null, "DaysLeftPostfix");
            Patch(harmony, GameAccess.SetClock, typeof(ClockDisplay), "SetClockPrefix", null);
            Patch(harmony, GameAccess.GetClockTimeFormatted, typeof(ClockDisplay), "GetClockTimeFormattedPrefix", null);
            Patch(harmony, GameAccess.SubmitChat, typeof(ChatCommand), "SubmitChatPrefix", null);
            Logger.LogInfo("Endless Days loaded; the game is patched.");
        }

        // A target that did not resolve is left unpatched.
        private static void Patch(Harmony harmony, MethodInfo target, Type owner, string prefix, string postfix)
        {
            if (target == null) return;
            // AccessTools.Method finds the patch method by name on owner; a null name leaves that
            // side out, so ReadDialogue, for example, gets only a prefix.
            harmony.Patch(target,
                prefix == null ? null : new HarmonyMethod(AccessTools.Method(owner, prefix)),
                postfix == null ? null : new HarmonyMethod(AccessTools.Method(owner, postfix)));
        }
    }
}
