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
			object? manager = GameAccess.RoundManagerInstance?.GetValue(null, null);
			if (manager != null)
			{
				ResetBudgets(manager);
				Plugin.Logger.LogInfo("New day of monster spawning (the monsters still alive stay).");
			}
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError("Fresh monster budget failed: " + ex);
		}
	}

	/// <summary>
	/// Despawns the living monsters, clears the spawn plan and starts spawning over from hour zero.
	/// </summary>
	internal static void Wipe()
	{
		try
		{
			object? manager = GameAccess.RoundManagerInstance?.GetValue(null, null);
			if (manager != null)
			{
				// Despawning runs before the plan and hour are reset.
				int despawned = DespawnLivingMonsters(manager);
				SpawnPlan.Clear();
				// Spawning counts from hour zero again.
				GameAccess.CurrentHour?.SetValue(manager, 0);
				ResetBudgets(manager);
				Plugin.Logger.LogInfo($"Morning wipe: {despawned} monsters despawned, spawning starts over.");
			}
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError("Morning wipe failed: " + ex);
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
		object[] snapshot = new object[count];
		list.CopyTo(snapshot, 0);
		int despawned = 0;
		foreach (object? enemy in snapshot)
		{
			try
			{
				// When IsEnemyDead is unresolved, every non-null enemy is treated as alive.
				if (enemy != null && (GameAccess.IsEnemyDead == null || !(bool)GameAccess.IsEnemyDead.GetValue(enemy)))
				{
					object? networkObject = GameAccess.EnemyNetworkObject.GetValue(enemy, null);
					if (networkObject != null)
					{
						// The count rises only after the despawn call returns; a throw skips that
						// enemy and the loop goes on.
						GameAccess.DespawnEnemyOnServer.Invoke(manager, [networkObject]);
						despawned++;
					}
				}
			}
			catch (Exception ex)
			{
				Plugin.Logger.LogDebug("Skipped a monster despawn: " + ex.Message);
			}
		}
		return despawned;
	}
}
