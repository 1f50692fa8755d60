using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace EndlessDays;

/// <summary>
/// Starts monster spawning over: either only the spawn budgets, or a morning wipe that also
/// despawns the living monsters and restarts the spawn schedule.
/// </summary>
internal static class MonsterReset
{
	/// <summary>
	/// Resets the spawn budgets without touching the monsters already out.
	/// </summary>
	internal static void FreshBudget()
	{
		try
		{
			object? value = GameAccess.RoundManagerInstance?.GetValue(null, null);
			if (value != null)
			{
				ResetBudgets(value);
				Plugin.Logger.LogInfo("New day of monster spawning (the monsters still alive stay).");
			}
		}
		catch (Exception arg)
		{
			Plugin.Logger.LogError("Fresh monster budget failed: " + arg);
		}
	}

	/// <summary>
	/// Despawns the living monsters, clears the spawn plan and starts spawning over from hour zero.
	/// </summary>
	internal static void Wipe()
	{
		try
		{
			object? value = GameAccess.RoundManagerInstance?.GetValue(null, null);
			if (value != null)
			{
				// Despawning runs before the plan and hour are reset.
				int num = DespawnLivingMonsters(value);
				SpawnPlan.Clear();
				// Spawning counts from hour zero again.
				GameAccess.CurrentHour?.SetValue(value, 0);
				ResetBudgets(value);
				Plugin.Logger.LogInfo($"Morning wipe: {num} monsters despawned, spawning starts over.");
			}
		}
		catch (Exception arg)
		{
			Plugin.Logger.LogError("Morning wipe failed: " + arg);
		}
	}

	private static void ResetBudgets(object manager)
	{
		// Only fields that resolved with matching types are written; if none resolved, this does
		// nothing.
		foreach (KeyValuePair<FieldInfo, object> spawnBudgetReset in GameAccess.SpawnBudgetResets)
		{
			spawnBudgetReset.Key.SetValue(manager, spawnBudgetReset.Value);
		}
	}

	/// <summary>
	/// Despawns every spawned enemy that is still alive through the game's own server despawn and
	/// returns how many were despawned.
	/// </summary>
	private static int DespawnLivingMonsters(object manager)
	{
		if (GameAccess.DespawnEnemyOnServer == null || GameAccess.EnemyNetworkObject == null || GameAccess.SpawnedEnemies?.GetValue(manager) is not IList { Count: var count } list)
		{
			return 0;
		}
		// The loop walks a snapshot because despawning may change the live list.
		object[] array = new object[count];
		list.CopyTo(array, 0);
		int num = 0;
		object[] array2 = array;
		foreach (object? value in array2)
		{
			try
			{
				// When IsEnemyDead is unresolved, every non-null enemy is treated as alive.
				if (value != null && (GameAccess.IsEnemyDead == null || !(bool)GameAccess.IsEnemyDead.GetValue(value)))
				{
					object? value2 = GameAccess.EnemyNetworkObject.GetValue(value, null);
					if (value2 != null)
					{
						// The count rises only after the despawn call returns; a throw skips that
						// enemy and the loop goes on.
						GameAccess.DespawnEnemyOnServer.Invoke(manager, [value2]);
						num++;
					}
				}
			}
			catch (Exception ex)
			{
				Plugin.Logger.LogDebug("Skipped a monster despawn: " + ex.Message);
			}
		}
		return num;
	}
}
