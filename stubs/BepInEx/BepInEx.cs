// Stand-in for BepInEx: the plug-in attribute and base class, the log and the loader that
// creates each plug-in and calls its Awake.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        internal ManualLogSource LogSource;

        protected ManualLogSource Logger
        {
            get { return LogSource; }
        }

        public ConfigFile Config { get; internal set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        public void LogDebug(object data) => Log("Debug", data);

        /// <summary>
        /// BepInEx passes log events to its listeners, such as the console and the log file; this
        /// stub only writes to the console.
        /// </summary>
        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loads each .dll of the plugins folder and starts each [BepInPlugin] class in it, with
        // its config file at <config folder>/<GUID>.cfg.
        public static List<BaseUnityPlugin> LoadPlugins(string pluginsFolder, string configFolder)
        {
            List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
            if (!Directory.Exists(pluginsFolder)) return plugins;
            foreach (string file in Directory.GetFiles(pluginsFolder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                {
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    if (info == null || !type.IsSubclassOf(typeof(BaseUnityPlugin))) continue;
                    Console.WriteLine("[Info   :BepInEx] Loading [" + info.Name + " " + info.Version + "]");
                    // BepInEx adds the plug-in as a component on a Unity GameObject and Unity then
                    // calls Awake; this stub constructs it directly and calls Awake by reflection.
                    BaseUnityPlugin plugin = (BaseUnityPlugin)Activator.CreateInstance(type, true);
                    plugin.LogSource = new ManualLogSource(info.Name);
                    plugin.Config = new ConfigFile(Path.Combine(configFolder, info.GUID + ".cfg"));
                    type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
                    plugins.Add(plugin);
                }
            }
            return plugins;
        }
    }
}
