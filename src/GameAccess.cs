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
	/// Covers private and static members too, so one flag set serves every lookup regardless of
	/// visibility.
	/// </summary>
	private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	internal static MethodInfo TimeOfDayUpdate;

	internal static FieldInfo CurrentDayTime;

	internal static FieldInfo TotalTime;

	internal static FieldInfo GlobalTime;

	internal static MethodInfo CalculatePlanetTime;

	internal static PropertyInfo TimeOfDayInstance;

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

	internal static FieldInfo PlanetHasTime;

	internal static PropertyInfo RoundManagerInstance;

	internal static FieldInfo CurrentHour;

	internal static FieldInfo HoursBetweenSpawnWaves;

	internal static FieldInfo EnemySpawnTimes;

	internal static FieldInfo CurrentEnemySpawnIndex;

	internal static FieldInfo AllEnemyVents;

	internal static FieldInfo VentSpawnTime;

	internal static FieldInfo VentOccupied;

	internal static FieldInfo VentEnemyTypeIndex;

	internal static MethodInfo SyncVentSpawnTime;

	internal static FieldInfo SpawnedEnemies;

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

	internal static FieldInfo[] DaysLeftTexts = [];

	internal static MethodInfo DisplayDaysLeft;

	internal static FieldInfo ShipLeavingEarlyIcon;

	internal static FieldInfo ChatTextField;

	internal static MethodInfo SubmitChat;

	/// <summary>
	/// Returns false only when a required type or core member is missing; optional members stay
	/// null, log a warning here, and turn off just their feature.
	/// </summary>
	internal static bool Resolve()
	{
		Type type = AccessTools.TypeByName("TimeOfDay");
		Type type2 = AccessTools.TypeByName("StartOfRound");
		Type type3 = AccessTools.TypeByName("SelectableLevel");
		if (type == null || type2 == null || type3 == null)
		{
			return false;
		}
		TimeOfDayUpdate = AccessTools.Method(type, "Update");
		TimeOfDayInstance = type.GetProperty("Instance", Any);
		CurrentDayTime = Field(type, "currentDayTime", typeof(float));
		TotalTime = Field(type, "totalTime", typeof(float));
		GlobalTime = Field(type, "globalTime", typeof(float));
		// Picks the overload that takes exactly one SelectableLevel, so another overload of the
		// same name is never bound.
		CalculatePlanetTime = type.GetMethod("CalculatePlanetTime", Any, null, [type3], null);
		IsServer = type.GetProperty("IsServer", BindingFlags.Instance | BindingFlags.Public);
		NormalizedTime = Field(type, "normalizedTimeOfDay", typeof(float));
		Hour = Field(type, "hour", typeof(int));
		NumberOfHours = Field(type, "numberOfHours", typeof(int));
		LengthOfHours = Field(type, "lengthOfHours", typeof(float));
		NextTimeSync = Field(type, "nextTimeSync", typeof(float));
		ShipLeaveAutomaticallyTime = Field(type, "shipLeaveAutomaticallyTime", typeof(float));
		SetShipLeaveEarlyClientRpc = type.GetMethod("SetShipLeaveEarlyClientRpc", Any);
		ShipLeavingAlertCalled = Field(type, "shipLeavingAlertCalled", typeof(bool));
		TimeOfDayEvents = AccessTools.Method(type, "TimeOfDayEvents");
		// No type check here; LeaveVote compares this field's value by reference with the array
		// passed to ReadDialogue.
		ShipLeavingEarlyDialogue = type.GetField("shipLeavingEarlyDialogue", Any);
		TimeUntilDeadline = Field(type, "timeUntilDeadline", typeof(float));
		GlobalTimeAtEndOfDay = Field(type, "globalTimeAtEndOfDay", typeof(float));
		UpdateProfitQuotaCurrentTime = AccessTools.Method(type, "UpdateProfitQuotaCurrentTime");
		PassTimeToNextDay = AccessTools.Method(type2, "PassTimeToNextDay");
		DeadlineMonitorText = type2.GetField("deadlineMonitorText", Any);
		SunAnimator = Field(type, "sunAnimator", typeof(Animator));
		SunDirect = Field(type, "sunDirect", typeof(Light));
		SunIndirect = Field(type, "sunIndirect", typeof(Light));
		PlanetHasTime = Field(type3, "planetHasTime", typeof(bool));
		StartOfRoundInstance = type2.GetProperty("Instance", Any);
		ShipHasLanded = Field(type2, "shipHasLanded", typeof(bool));
		ShipIsLeaving = Field(type2, "shipIsLeaving", typeof(bool));
		CurrentLevel = type2.GetField("currentLevel", Any);
		InShipPhase = Field(type2, "inShipPhase", typeof(bool));
		// These run before the required check and warnings below, so the round manager and HUD
		// members are already set when the warnings test them.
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
		if (!CanShiftSpawnSchedule)
		{
			Plugin.Logger.LogWarning("Spawn schedule not found; monsters may stop spawning after the first midnight.");
		}
		// IsEnemyDead is not needed here; when it is null, every non-null spawned enemy counts as
		// alive.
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
	/// Holding the deadline needs all three members; with any of them null, it reports false.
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
	/// Shifting the spawn schedule needs all five members; CurrentEnemySpawnIndex,
	/// VentEnemyTypeIndex and SyncVentSpawnTime are not part of this check.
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

	private static void ResolveRoundManager()
	{
		Type type = AccessTools.TypeByName("RoundManager");
		Type type2 = AccessTools.TypeByName("EnemyAI");
		Type type3 = AccessTools.TypeByName("EnemyVent");
		if (type == null)
		{
			return;
		}
		RoundManagerInstance = type.GetProperty("Instance", Any);
		CurrentHour = Field(type, "currentHour", typeof(int));
		HoursBetweenSpawnWaves = Field(type, "hourTimeBetweenEnemySpawnBatches", typeof(int));
		EnemySpawnTimes = Field(type, "enemySpawnTimes", typeof(List<int>));
		CurrentEnemySpawnIndex = Field(type, "currentEnemySpawnIndex", typeof(int));
		// The field must be typed as an array of the vent type; without that type it stays null,
		// and so does CanShiftSpawnSchedule.
		AllEnemyVents = ((type3 == null) ? null : Field(type, "allEnemyVents", type3.MakeArrayType()));
		if (type3 != null)
		{
			VentSpawnTime = Field(type3, "spawnTime", typeof(float));
			VentOccupied = Field(type3, "occupied", typeof(bool));
			VentEnemyTypeIndex = Field(type3, "enemyTypeIndex", typeof(int));
			// Only the overload taking two ints is accepted.
			SyncVentSpawnTime = type3.GetMethod("SyncVentSpawnTimeClientRpc", Any, null, [typeof(int), typeof(int)], null);
		}
		SpawnedEnemies = type.GetField("SpawnedEnemies", Any);
		MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
		// The first one-parameter DespawnEnemyOnServer in reflection order wins; the break stops
		// later overloads from replacing it.
		foreach (MethodInfo methodInfo in methods)
		{
			if (methodInfo.Name == "DespawnEnemyOnServer" && methodInfo.GetParameters().Length == 1)
			{
				DespawnEnemyOnServer = methodInfo;
				break;
			}
		}
		if (type2 != null)
		{
			IsEnemyDead = Field(type2, "isEnemyDead", typeof(bool));
			EnemyNetworkObject = type2.GetProperty("NetworkObject", BindingFlags.Instance | BindingFlags.Public);
		}
		// 0f is a float, and AddReset requires the field's exact type, so a field with this name
		// but an int type is not added to the resets.
		string[] array = ["currentEnemyPower", "currentEnemyPowerNoDeaths", "currentOutsideEnemyPower", "currentOutsideEnemyPowerNoDeaths", "currentDaytimeEnemyPower", "currentDaytimeEnemyPowerNoDeaths", "currentWeedEnemyPower"];
		foreach (string name in array)
		{
			AddReset(type, name, 0f);
		}
		AddReset(type, "cannotSpawnMoreInsideEnemies", false);
		AddReset(type, "currentInsideEnemyDiversityLevel", 0);
		AddReset(type, "currentOutsideEnemyDiversityLevel", 0);
		AddReset(type, "minEnemiesToSpawn", 0);
		AddReset(type, "minOutsideEnemiesToSpawn", 0);
		// These flags are restored to true, while the fields above go back to 0 or false.
		string[] array2 = ["firstTimeSpawningEnemies", "firstTimeSpawningOutsideEnemies", "firstTimeSpawningDaytimeEnemies", "firstTimeSpawningWeedEnemies"];
		foreach (string name2 in array2)
		{
			AddReset(type, name2, true);
		}
	}

	private static void ResolveHud()
	{
		Type type = AccessTools.TypeByName("HUDManager");
		if (type == null)
		{
			return;
		}
		HudInstance = type.GetProperty("Instance", Any);
		ClockNumber = type.GetField("clockNumber", Any);
		MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
		foreach (MethodInfo methodInfo in methods)
		{
			// Any overload named DisplayTip is accepted and the first found is kept;
			// NewDayPopup.Tip fills its arguments to fit whatever parameter list it has.
			if (methodInfo.Name == "DisplayTip" && DisplayTip == null)
			{
				DisplayTip = methodInfo;
			}
		}
		// SetClock and GetClockTimeFormatted are both matched on (float, float, bool).
		Type[] types = [typeof(float), typeof(float), typeof(bool)];
		SetClock = type.GetMethod("SetClock", Any, null, types, null);
		GetClockTimeFormatted = type.GetMethod("GetClockTimeFormatted", Any, null, types, null);
		ReadDialogue = AccessTools.Method(type, "ReadDialogue");
		DisplayDaysLeft = type.GetMethod("DisplayDaysLeft", Any, null, [typeof(int)], null);
		// Always two entries, either of which is null if its field is missing.
		DaysLeftTexts = [type.GetField("profitQuotaDaysLeftText", Any), type.GetField("profitQuotaDaysLeftText2", Any)];
		ShipLeavingEarlyIcon = type.GetField("shipLeavingEarlyIcon", Any);
		ChatTextField = type.GetField("chatTextField", Any);
		SubmitChat = AccessTools.Method(type, "SubmitChat_performed");
	}

	/// <summary>
	/// Reads a "text" property from the object the field holds. Returns null if the owner, field,
	/// held object or property is missing, or if the value is not a string.
	/// </summary>
	internal static string GetText(object owner, FieldInfo field)
	{
		object obj = ((owner != null && field != null) ? field.GetValue(owner) : null);
		return obj?.GetType().GetProperty("text")?.GetValue(obj, null) as string;
	}

	/// <summary>
	/// Does nothing if the owner, field, held object or "text" property is missing.
	/// </summary>
	internal static void SetText(object owner, FieldInfo field, string text)
	{
		object obj = ((owner != null && field != null) ? field.GetValue(owner) : null);
		PropertyInfo property = obj?.GetType().GetProperty("text");
		property?.SetValue(obj, text, null);
	}

	/// <summary>
	/// Requires an exact field type match: a field with the right name and a derived or assignable
	/// type still returns null.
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
	/// The boxed value's runtime type is the type the field must have; for example, 0 only matches
	/// an int field and false only a bool field.
	/// </summary>
	private static void AddReset(Type type, string name, object value)
	{
		FieldInfo fieldInfo = Field(type, name, value.GetType());
		if (fieldInfo != null)
		{
			SpawnBudgetResets.Add(new KeyValuePair<FieldInfo, object>(fieldInfo, value));
		}
	}
}
