/*
 * Resolves the game's private time-of-day, round, round-manager, enemy and HUD members by name and
 * keeps the handles in static fields that the other classes read. Resolve has to run before any
 * handle is used. It returns false when a required type or member is missing, and it only logs a
 * warning for optional ones, which stay null so that every caller checks them first. A field
 * resolves only when its declared type matches exactly, so a member that was renamed or retyped
 * becomes null instead of a wrong field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace EndlessDays;

/// <summary>
/// Game members that are private in their own sources, named once so every patch shares one set.
/// Everything is resolved once; a missing optional member disables its feature.
/// </summary>
internal static class GameAccess
{
	/// <summary>
	/// Covers instance and static, public and non-public members, so private fields and the static
	/// Instance properties are found with one set of flags.
	/// </summary>
	private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>
	/// This and the handles for current day time, total time, global time, planet time calculation,
	/// the server flag, the round instance, ship landed, ship leaving and current level are
	/// required: Resolve returns false if any of them is null.
	/// </summary>
	internal static MethodInfo TimeOfDayUpdate;

	internal static FieldInfo CurrentDayTime;

	internal static FieldInfo TotalTime;

	internal static FieldInfo GlobalTime;

	internal static MethodInfo CalculatePlanetTime;

	internal static PropertyInfo TimeOfDayInstance;

	/// <summary>
	/// Looked up as a public instance property only, not with Any.
	/// </summary>
	internal static PropertyInfo IsServer;

	internal static FieldInfo NormalizedTime;

	internal static FieldInfo Hour;

	internal static FieldInfo NumberOfHours;

	internal static FieldInfo LengthOfHours;

	internal static FieldInfo NextTimeSync;

	internal static FieldInfo ShipLeaveAutomaticallyTime;

	internal static MethodInfo SetShipLeaveEarlyClientRpc;

	internal static FieldInfo ShipLeavingAlertCalled;

	internal static MethodInfo TimeOfDayEvents;

	internal static FieldInfo ShipLeavingEarlyDialogue;

	internal static FieldInfo TimeUntilDeadline;

	internal static FieldInfo GlobalTimeAtEndOfDay;

	internal static MethodInfo UpdateProfitQuotaCurrentTime;

	/// <summary>
	/// Resolved on the round type, not the time-of-day type; CanHoldDeadline needs it together with
	/// the two deadline fields above.
	/// </summary>
	internal static MethodInfo PassTimeToNextDay;

	internal static FieldInfo DeadlineMonitorText;

	internal static FieldInfo SunAnimator;

	internal static FieldInfo SunDirect;

	internal static FieldInfo SunIndirect;

	internal static PropertyInfo StartOfRoundInstance;

	internal static FieldInfo ShipHasLanded;

	internal static FieldInfo ShipIsLeaving;

	internal static FieldInfo CurrentLevel;

	internal static FieldInfo InShipPhase;

	/// <summary>
	/// Resolved on the level type, not on the time-of-day or round type.
	/// </summary>
	internal static FieldInfo PlanetHasTime;

	internal static PropertyInfo RoundManagerInstance;

	internal static FieldInfo CurrentHour;

	internal static FieldInfo HoursBetweenSpawnWaves;

	internal static FieldInfo EnemySpawnTimes;

	internal static FieldInfo CurrentEnemySpawnIndex;

	internal static FieldInfo AllEnemyVents;

	/// <summary>
	/// Vent handles are resolved on the vent type, so they apply to the elements of the
	/// AllEnemyVents array rather than to the round manager.
	/// </summary>
	internal static FieldInfo VentSpawnTime;

	internal static FieldInfo VentOccupied;

	internal static FieldInfo VentEnemyTypeIndex;

	/// <summary>
	/// Matched only when the method takes exactly two int parameters.
	/// </summary>
	internal static MethodInfo SyncVentSpawnTime;

	internal static FieldInfo SpawnedEnemies;

	/// <summary>
	/// The first round-manager method of this name that takes exactly one parameter; MonsterReset
	/// passes it an enemy's network object.
	/// </summary>
	internal static MethodInfo DespawnEnemyOnServer;

	internal static FieldInfo IsEnemyDead;

	internal static PropertyInfo EnemyNetworkObject;

	/// <summary>Spawn budget fields of the round manager with the values they start a level with.</summary>
	internal static readonly List<KeyValuePair<FieldInfo, object>> SpawnBudgetResets = [];

	internal static PropertyInfo HudInstance;

	internal static MethodInfo DisplayTip;

	internal static MethodInfo SetClock;

	internal static MethodInfo GetClockTimeFormatted;

	internal static FieldInfo ClockNumber;

	internal static MethodInfo ReadDialogue;

	/// <summary>
	/// Starts empty so that it is never null; after ResolveHud it holds two entries, and either one
	/// may be null.
	/// </summary>
	internal static FieldInfo[] DaysLeftTexts = [];

	internal static MethodInfo DisplayDaysLeft;

	internal static FieldInfo ShipLeavingEarlyIcon;

	internal static FieldInfo ChatTextField;

	internal static MethodInfo SubmitChat;

	internal static bool Resolve()
	{
		// Without these three types nothing else can be resolved, so Resolve stops at once and
		// leaves every handle unset.
		Type timeOfDayType = AccessTools.TypeByName("TimeOfDay");
		Type startOfRoundType = AccessTools.TypeByName("StartOfRound");
		Type selectableLevelType = AccessTools.TypeByName("SelectableLevel");
		if (timeOfDayType == null || startOfRoundType == null || selectableLevelType == null)
		{
			return false;
		}
		TimeOfDayUpdate = AccessTools.Method(timeOfDayType, "Update");
		TimeOfDayInstance = timeOfDayType.GetProperty("Instance", Any);
		CurrentDayTime = Field(timeOfDayType, "currentDayTime", typeof(float));
		TotalTime = Field(timeOfDayType, "totalTime", typeof(float));
		GlobalTime = Field(timeOfDayType, "globalTime", typeof(float));
		// Picks the overload with a single level-type parameter.
		CalculatePlanetTime = timeOfDayType.GetMethod("CalculatePlanetTime", Any, null, [selectableLevelType], null);
		IsServer = timeOfDayType.GetProperty("IsServer", BindingFlags.Instance | BindingFlags.Public);
		NormalizedTime = Field(timeOfDayType, "normalizedTimeOfDay", typeof(float));
		Hour = Field(timeOfDayType, "hour", typeof(int));
		NumberOfHours = Field(timeOfDayType, "numberOfHours", typeof(int));
		LengthOfHours = Field(timeOfDayType, "lengthOfHours", typeof(float));
		NextTimeSync = Field(timeOfDayType, "nextTimeSync", typeof(float));
		ShipLeaveAutomaticallyTime = Field(timeOfDayType, "shipLeaveAutomaticallyTime", typeof(float));
		SetShipLeaveEarlyClientRpc = timeOfDayType.GetMethod("SetShipLeaveEarlyClientRpc", Any);
		ShipLeavingAlertCalled = Field(timeOfDayType, "shipLeavingAlertCalled", typeof(bool));
		TimeOfDayEvents = AccessTools.Method(timeOfDayType, "TimeOfDayEvents");
		// No type check here; LeaveVote only compares this field's value with a dialogue array by
		// reference.
		ShipLeavingEarlyDialogue = timeOfDayType.GetField("shipLeavingEarlyDialogue", Any);
		TimeUntilDeadline = Field(timeOfDayType, "timeUntilDeadline", typeof(float));
		GlobalTimeAtEndOfDay = Field(timeOfDayType, "globalTimeAtEndOfDay", typeof(float));
		UpdateProfitQuotaCurrentTime = AccessTools.Method(timeOfDayType, "UpdateProfitQuotaCurrentTime");
		PassTimeToNextDay = AccessTools.Method(startOfRoundType, "PassTimeToNextDay");
		DeadlineMonitorText = startOfRoundType.GetField("deadlineMonitorText", Any);
		SunAnimator = Field(timeOfDayType, "sunAnimator", typeof(Animator));
		SunDirect = Field(timeOfDayType, "sunDirect", typeof(Light));
		SunIndirect = Field(timeOfDayType, "sunIndirect", typeof(Light));
		PlanetHasTime = Field(selectableLevelType, "planetHasTime", typeof(bool));
		StartOfRoundInstance = startOfRoundType.GetProperty("Instance", Any);
		ShipHasLanded = Field(startOfRoundType, "shipHasLanded", typeof(bool));
		ShipIsLeaving = Field(startOfRoundType, "shipIsLeaving", typeof(bool));
		CurrentLevel = startOfRoundType.GetField("currentLevel", Any);
		InShipPhase = Field(startOfRoundType, "inShipPhase", typeof(bool));
		// These run before the required check, so the round-manager and HUD handles are filled
		// even when Resolve then returns false, and the warnings below can read them.
		ResolveRoundManager();
		ResolveHud();
		if (TimeOfDayUpdate == null || CurrentDayTime == null || TotalTime == null || GlobalTime == null || CalculatePlanetTime == null || IsServer == null || StartOfRoundInstance == null || ShipHasLanded == null || ShipIsLeaving == null || CurrentLevel == null)
		{
			return false;
		}
		if (NextTimeSync == null)
		{
			Plugin.Logger.LogWarning("Clock sync not found; other players' clocks may lag behind after midnight.");
		}
		if (ShipLeavingAlertCalled == null || TimeOfDayEvents == null)
		{
			Plugin.Logger.LogWarning("Ship warning not found; the 'leaving at midnight' warning may still play.");
		}
		// Computed from fields that ResolveRoundManager has just set, so it must come after that
		// call.
		if (!CanShiftSpawnSchedule)
		{
			Plugin.Logger.LogWarning("Spawn schedule not found; monsters may stop spawning after the first midnight.");
		}
		if (DespawnEnemyOnServer == null || SpawnedEnemies == null || EnemyNetworkObject == null)
		{
			Plugin.Logger.LogWarning("Enemy despawn code not found; the morning wipe is off (the day cycle still works).");
		}
		if (!CanHoldDeadline)
		{
			Plugin.Logger.LogWarning("Quota deadline not found; a long stay on a moon may use up more than one job.");
		}
		if (SunAnimator == null)
		{
			Plugin.Logger.LogWarning("Sky animation not found; the night sky and sunrise follow the game's clock.");
		}
		if (SetClock == null || ClockNumber == null)
		{
			Plugin.Logger.LogWarning("HUD clock not found; the clock will show the game's own time at night.");
		}
		if (DisplayTip == null)
		{
			Plugin.Logger.LogWarning("HUD popup not found; no new-day message.");
		}
		return true;
	}

	/// <summary>
	/// True only when the time until the deadline, the global time at end of day and the
	/// pass-to-next-day method were all found.
	/// </summary>
	internal static bool CanHoldDeadline
	{
		get
		{
			if (TimeUntilDeadline != null && GlobalTimeAtEndOfDay != null)
			{
				return PassTimeToNextDay != null;
			}
			return false;
		}
	}

	/// <summary>
	/// True only when the current hour, the spawn time list, the vent array and both vent fields
	/// were found; the spawn index and hours-between-waves fields are not required.
	/// </summary>
	internal static bool CanShiftSpawnSchedule
	{
		get
		{
			if (CurrentHour != null && EnemySpawnTimes != null && AllEnemyVents != null && VentSpawnTime != null)
			{
				return VentOccupied != null;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns early when the round manager type is missing, which leaves every round-manager
	/// handle null and SpawnBudgetResets empty.
	/// </summary>
	private static void ResolveRoundManager()
	{
		Type type = AccessTools.TypeByName("RoundManager");
		Type enemyAIType = AccessTools.TypeByName("EnemyAI");
		Type enemyVentType = AccessTools.TypeByName("EnemyVent");
		if (type == null)
		{
			return;
		}
		RoundManagerInstance = type.GetProperty("Instance", Any);
		CurrentHour = Field(type, "currentHour", typeof(int));
		HoursBetweenSpawnWaves = Field(type, "hourTimeBetweenEnemySpawnBatches", typeof(int));
		EnemySpawnTimes = Field(type, "enemySpawnTimes", typeof(List<int>));
		CurrentEnemySpawnIndex = Field(type, "currentEnemySpawnIndex", typeof(int));
		// The vent array field has to be typed exactly as an array of the vent type, so it stays
		// null when the vent type is missing.
		AllEnemyVents = enemyVentType == null ? null : Field(type, "allEnemyVents", enemyVentType.MakeArrayType());
		if (enemyVentType != null)
		{
			VentSpawnTime = Field(enemyVentType, "spawnTime", typeof(float));
			VentOccupied = Field(enemyVentType, "occupied", typeof(bool));
			VentEnemyTypeIndex = Field(enemyVentType, "enemyTypeIndex", typeof(int));
			SyncVentSpawnTime = enemyVentType.GetMethod("SyncVentSpawnTimeClientRpc", Any, null, [typeof(int), typeof(int)], null);
		}
		SpawnedEnemies = type.GetField("SpawnedEnemies", Any);
		foreach (MethodInfo method in type.GetMethods(Any))
		{
			if (method.Name == "DespawnEnemyOnServer" && method.GetParameters().Length == 1)
			{
				DespawnEnemyOnServer = method;
				break;
			}
		}
		// The enemy's dead flag and network object are resolved only when the enemy AI type
		// exists.
		if (enemyAIType != null)
		{
			IsEnemyDead = Field(enemyAIType, "isEnemyDead", typeof(bool));
			EnemyNetworkObject = enemyAIType.GetProperty("NetworkObject", BindingFlags.Instance | BindingFlags.Public);
		}
		// Each of these budget fields is reset to 0f. Because AddReset matches on the value's
		// runtime type, only a field of this name typed float is added, and a field of another
		// type is skipped.
		string[] enemyPowerFields = ["currentEnemyPower", "currentEnemyPowerNoDeaths", "currentOutsideEnemyPower", "currentOutsideEnemyPowerNoDeaths", "currentDaytimeEnemyPower", "currentDaytimeEnemyPowerNoDeaths", "currentWeedEnemyPower"];
		foreach (string name in enemyPowerFields)
		{
			AddReset(type, name, 0f);
		}
		// The false flag, the diversity levels and the minimum counts all go back to these values,
		// and each field is added only if its type matches bool or int exactly.
		AddReset(type, "cannotSpawnMoreInsideEnemies", false);
		AddReset(type, "currentInsideEnemyDiversityLevel", 0);
		AddReset(type, "currentOutsideEnemyDiversityLevel", 0);
		AddReset(type, "minEnemiesToSpawn", 0);
		AddReset(type, "minOutsideEnemiesToSpawn", 0);
		// These first-time flags are set back to true, so the round manager treats the next
		// spawning pass as the first one.
		string[] firstTimeFlags = ["firstTimeSpawningEnemies", "firstTimeSpawningOutsideEnemies", "firstTimeSpawningDaytimeEnemies", "firstTimeSpawningWeedEnemies"];
		foreach (string name in firstTimeFlags)
		{
			AddReset(type, name, true);
		}
	}

	/// <summary>
	/// Returns early when the HUD type is missing, which leaves every HUD handle null and
	/// DaysLeftTexts empty.
	/// </summary>
	private static void ResolveHud()
	{
		Type type = AccessTools.TypeByName("HUDManager");
		if (type == null)
		{
			return;
		}
		HudInstance = type.GetProperty("Instance", Any);
		ClockNumber = type.GetField("clockNumber", Any);
		// Keeps the first DisplayTip method of any signature. NewDayPopup fills in its arguments
		// from whatever parameter list this method has.
		foreach (MethodInfo method in type.GetMethods(Any))
		{
			if (method.Name == "DisplayTip" && DisplayTip == null)
			{
				DisplayTip = method;
			}
		}
		// Both clock methods are matched only with the parameter list (float, float, bool).
		Type[] types = [typeof(float), typeof(float), typeof(bool)];
		SetClock = type.GetMethod("SetClock", Any, null, types, null);
		GetClockTimeFormatted = type.GetMethod("GetClockTimeFormatted", Any, null, types, null);
		ReadDialogue = AccessTools.Method(type, "ReadDialogue");
		DisplayDaysLeft = type.GetMethod("DisplayDaysLeft", Any, null, [typeof(int)], null);
		DaysLeftTexts = [type.GetField("profitQuotaDaysLeftText", Any), type.GetField("profitQuotaDaysLeftText2", Any)];
		ShipLeavingEarlyIcon = type.GetField("shipLeavingEarlyIcon", Any);
		ChatTextField = type.GetField("chatTextField", Any);
		SubmitChat = AccessTools.Method(type, "SubmitChat_performed");
	}

	/// <summary>
	/// Reads a property named text on the runtime type of the object held in the field. It returns
	/// null when the owner, the field, the held object or the property is missing, or when the
	/// value is not a string.
	/// </summary>
	internal static string GetText(object owner, FieldInfo field)
	{
		object held = owner != null && field != null ? field.GetValue(owner) : null;
		return held?.GetType().GetProperty("text")?.GetValue(held, null) as string;
	}

	/// <summary>
	/// The same lookup as GetText, but it writes instead; it does nothing when any link in the
	/// chain is missing.
	/// </summary>
	internal static void SetText(object owner, FieldInfo field, string text)
	{
		object held = owner != null && field != null ? field.GetValue(owner) : null;
		held?.GetType().GetProperty("text")?.SetValue(held, text, null);
	}

	/// <summary>
	/// Requires exact type equality, so a field of this name with a derived or different type gives
	/// null. For example, a currentDayTime field typed double would not resolve.
	/// </summary>
	private static FieldInfo Field(Type type, string name, Type expected)
	{
		FieldInfo field = type.GetField(name, Any);
		if (field != null && field.FieldType == expected)
		{
			return field;
		}
		return null;
	}

	/// <summary>
	/// The expected type comes from value.GetType(). A value of 0f asks for a float field and 0
	/// asks for an int field, so the boxed value always fits any field that gets added.
	/// </summary>
	private static void AddReset(Type type, string name, object value)
	{
		FieldInfo field = Field(type, name, value.GetType());
		if (field != null)
		{
			SpawnBudgetResets.Add(new KeyValuePair<FieldInfo, object>(field, value));
		}
	}
}
