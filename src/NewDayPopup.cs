/*
 * Shows the new-day message through the HUD's DisplayTip method, which GameAccess resolves without
 * knowing its signature, so Tip builds an argument array to fit whatever parameters that method
 * has.
 */
using System;
using System.Reflection;

namespace EndlessDays;

/// <summary>
/// The new-day message, shown through the game's own HUD tip popup.
/// </summary>
internal static class NewDayPopup
{
	internal static void Show(int day)
	{
		Tip("A NEW DAY", Plugin.BoundConfig.OneJobPerLanding.Value ? $"Day {day} on this moon. Still the same job: the deadline only moves when you leave." : $"Day {day} on this moon. The ship waits until you pull the lever.");
	}

	internal static void Tip(string header, string body)
	{
		try
		{
			object? hud = GameAccess.HudInstance?.GetValue(null, null);
			MethodInfo displayTip = GameAccess.DisplayTip;
			if (hud != null && displayTip != null)
			{
				ParameterInfo[] parameters = displayTip.GetParameters();
				object[] args = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					Type parameterType = parameters[i].ParameterType;
					// Each parameter gets its declared default value if it has one. If not, a
					// value-type parameter gets its zero value and a reference-type parameter gets
					// null. The first two slots are then replaced with the header and the body.
					args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null;
				}
				if (args.Length != 0)
				{
					args[0] = header;
				}
				if (args.Length > 1)
				{
					args[1] = body;
				}
				displayTip.Invoke(hud, args);
			}
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogDebug("HUD tip failed: " + ex.Message);
		}
	}
}
