using System;
using System.Globalization;

namespace EndlessDays;

/// <summary>
/// The host's chat command "/skip H": the clock moves on to hour H (0 to 23) of the moon's day.
/// </summary>
internal static class ChatCommand
{
	private const string Command = "/skip";

	/// <summary>
	/// A skip command is taken out of the chat field, so the game sends nothing; any other text
	/// goes to the chat as before.
	/// </summary>
	internal static void SubmitChatPrefix(object __instance)
	{
		string[] words = GameAccess.GetText(__instance, GameAccess.ChatTextField)?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words == null || words.Length != 2 || words[0] != Command || !int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out int hour) || hour > 23)
		{
			return;
		}
		GameAccess.SetText(__instance, GameAccess.ChatTextField, "");
		// The day starts at 6 AM, so hour H of the clock is (H + 18) mod 24 hours after six.
		DayLoop.SkipTo((hour + 18) % 24);
	}
}
