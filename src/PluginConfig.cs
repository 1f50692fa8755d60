/*
 * Binds five boolean settings in the General section of the plugin's config file. Each setting
 * becomes a read-only entry that the rest of the plugin reads through Plugin.BoundConfig. After
 * binding, any entries stored in the file that are no longer bound are removed, and the file is
 * saved.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;

namespace EndlessDays
{
    internal sealed class PluginConfig
    {
        internal readonly ConfigEntry<bool> Enabled;
        internal readonly ConfigEntry<bool> FreshSpawnsEachMorning;
        internal readonly ConfigEntry<bool> WipeMonstersEachMorning;
        internal readonly ConfigEntry<bool> ShowNewDayMessage;
        internal readonly ConfigEntry<bool> OneJobPerLanding;

        internal PluginConfig(ConfigFile cfg)
        {
            Enabled = cfg.Bind("General", "Enabled", true,
                "Turn the endless day on or off. The host's setting decides for the whole lobby.");
            FreshSpawnsEachMorning = cfg.Bind("General", "FreshSpawnsEachMorning", true,
                "At 6 AM a new day of monster spawning starts on top of the monsters still alive, "
                + "so they pile up the longer you stay (host only). Off: once the moon's monster "
                + "limit is full, new monsters only come when others die.");
            WipeMonstersEachMorning = cfg.Bind("General", "WipeMonstersEachMorning", false,
                "At 6 AM, despawn every living monster and start monster spawning over, like a "
                + "fresh landing (host only). Off: monsters carry over and spawn exactly as the "
                + "game decides.");
            ShowNewDayMessage = cfg.Bind("General", "ShowNewDayMessage", true,
                "Show a popup when a new day starts at midnight.");
            OneJobPerLanding = cfg.Bind("General", "OneJobPerLanding", true,
                "However long you stay on a moon, the quota deadline goes down by one job when "
                + "you leave, like a normal landing, and the deadline screens and warnings say "
                + "jobs instead of days. Off: the deadline runs down with the clock, so a long "
                + "stay can use up several days. The host's setting decides the deadline; the "
                + "wording follows each player's own.");
            // This runs after every Bind, because binding a key takes it out of the orphaned set.
            // Run any earlier, it would throw away saved values for settings that are not yet
            // bound.
            ClearUnusedEntries(cfg);
        }

        private static void ClearUnusedEntries(ConfigFile cfg)
        {
            // The orphaned set is reached by reflection on a non-public property.
            PropertyInfo p = cfg.GetType().GetProperty("OrphanedEntries",
                BindingFlags.Instance | BindingFlags.NonPublic);
            // If the property is missing, has another type or is empty, nothing is changed and the
            // file is not saved.
            if (!(p != null && p.GetValue(cfg, null)
                    is Dictionary<ConfigDefinition, string> orphaned)
                || orphaned.Count == 0) return;
            orphaned.Clear();
            // Saving rewrites the file without the cleared entries.
            cfg.Save();
        }
    }
}
