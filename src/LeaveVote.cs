using System;
using System.Reflection;
using UnityEngine;

namespace EndlessDays;

/// <summary>
/// What the player reads while a landed ship waits after the dead crew's vote: the game's own
/// warning is replaced with a sentence that says the ship waits for the lever, and the automatic
/// leave time comes from the day loop.
/// </summary>
internal static class LeaveVote
{
	private const string GameVoteMessage = "WARNING! Please return by";

	private const string Suggestion = "The dead crew voted to leave. Head back to the ship and pull the lever when you're ready.";

	/// <summary>
	/// Replaces the body of the game's early-leave dialogue with a sentence that says the ship waits
	/// for the lever.
	/// </summary>
	internal static void ReadDialoguePrefix(object dialogueArray)
	{
		if (!DayLoop.Active || dialogueArray is not Array array || array.Length == 0 || GameAccess.ShipLeavingEarlyDialogue == null)
		{
			return;
		}
		object? timeOfDay = GameAccess.TimeOfDayInstance?.GetValue(null, null);
		// Only the game's own early-leave dialogue array, matched by reference, is changed; other
		// dialogues read through ReadDialogue pass unchanged.
		if (timeOfDay == null || array != GameAccess.ShipLeavingEarlyDialogue.GetValue(timeOfDay))
		{
			return;
		}
		object dialogue = array.GetValue(0);
		FieldInfo bodyText = dialogue?.GetType().GetField("bodyText");
		string text = bodyText?.GetValue(dialogue) as string;
		// The ordinal prefix test means text that was already replaced, or any other body, is left
		// as it is.
		if (text != null && text.StartsWith(GameVoteMessage, StringComparison.Ordinal))
		{
			bodyText.SetValue(dialogue, Suggestion);
		}
	}

	/// <summary>
	/// After the vote, moves the automatic leave time to the day loop's value, clears the leaving
	/// alert and hides the HUD's early-leave icon.
	/// </summary>
	internal static void VotePassedPostfix(object __instance)
	{
		if (DayLoop.Active)
		{
			// DayLoop.LeaveTimeOnLanding takes the place of whatever leave time the vote set.
			GameAccess.ShipLeaveAutomaticallyTime?.SetValue(__instance, DayLoop.LeaveTimeOnLanding);
			GameAccess.ShipLeavingAlertCalled?.SetValue(__instance, false);
			// Hiding the icon is optional; a failure is only logged at debug level, after the
			// leave time and alert were already written.
			try
			{
				object? hud = GameAccess.HudInstance?.GetValue(null, null);
				if (GameAccess.ShipLeavingEarlyIcon?.GetValue(hud) is Behaviour behaviour)
				{
					behaviour.enabled = false;
				}
			}
			catch (Exception ex)
			{
				Plugin.Logger.LogDebug("Leave icon: " + ex.Message);
			}
			Plugin.Logger.LogInfo("The dead crew voted to leave; the ship waits for the lever.");
		}
	}
}
