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
		// The body text depends on OneJobPerLanding; the header is the same in both cases.
		Tip("A NEW DAY", Plugin.BoundConfig.OneJobPerLanding.Value ? $"Day {day} on this moon. Still the same job: the deadline only moves when you leave." : $"Day {day} on this moon. The ship waits until you pull the lever.");
	}

	internal static void Tip(string header, string body)
	{
		try
		{
			object? value = GameAccess.HudInstance?.GetValue(null, null);
			MethodInfo displayTip = GameAccess.DisplayTip;
			if (value != null && !(displayTip == null))
			{
				ParameterInfo[] parameters = displayTip.GetParameters();
				// Builds arguments for whichever overload was found: a parameter's declared
				// default if it has one, otherwise zero for value types and null for reference
				// types.
				object[] array = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					Type parameterType = parameters[i].ParameterType;
					array[i] = (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null));
				}
				// Header and body go into the first two slots only if the overload has that many
				// parameters.
				if (array.Length != 0)
				{
					array[0] = header;
				}
				if (array.Length > 1)
				{
					array[1] = body;
				}
				displayTip.Invoke(value, array);
			}
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogDebug("HUD tip failed: " + ex.Message);
		}
	}
}
