using System;
using System.Collections.Generic;

namespace EndlessDays
{
    // The round manager's spawn plan is kept in game hours and seconds, so it moves back with
    // each step of the clock; otherwise the waves would wait for an hour the clock never reaches.
    internal static class SpawnPlan
    {
        internal static void ShiftBack(int hours, float lengthOfHours)
        {
            if (!GameAccess.CanShiftSpawnSchedule) return;
            try
            {
                object manager = GameAccess.RoundManagerInstance?.GetValue(null, null);
                if (manager == null) return;
                GameAccess.CurrentHour.SetValue(manager, (int)GameAccess.CurrentHour.GetValue(manager) - hours);
                float seconds = hours * lengthOfHours;
                List<int> times = (List<int>)GameAccess.EnemySpawnTimes.GetValue(manager);
                for (int i = 0; i < times.Count; i++) times[i] -= (int)seconds;
                foreach (object vent in (Array)GameAccess.AllEnemyVents.GetValue(manager))
                {
                    if (vent == null || !(bool)GameAccess.VentOccupied.GetValue(vent)) continue;
                    float time = (float)GameAccess.VentSpawnTime.GetValue(vent) - seconds;
                    GameAccess.VentSpawnTime.SetValue(vent, time);
                    // Every player's vent gets the new time through the game's own call.
                    if (GameAccess.SyncVentSpawnTime != null && GameAccess.VentEnemyTypeIndex != null)
                        GameAccess.SyncVentSpawnTime.Invoke(vent, new object[] { (int)time, GameAccess.VentEnemyTypeIndex.GetValue(vent) });
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Spawn plan shift failed: " + e);
            }
        }

        // Drops every planned spawn: the times, the index into them and the occupied vents.
        internal static void Clear()
        {
            object manager = GameAccess.RoundManagerInstance?.GetValue(null, null);
            if (manager == null) return;
            (GameAccess.EnemySpawnTimes?.GetValue(manager) as List<int>)?.Clear();
            GameAccess.CurrentEnemySpawnIndex?.SetValue(manager, 0);
            if (GameAccess.VentOccupied == null || !(GameAccess.AllEnemyVents?.GetValue(manager) is Array vents)) return;
            foreach (object vent in vents)
            {
                if (vent != null) GameAccess.VentOccupied.SetValue(vent, false);
            }
        }
    }
}
