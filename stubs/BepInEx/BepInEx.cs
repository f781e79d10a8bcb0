/*
 * Stand-in for the BepInEx mod loader's plugin side: the plugin attributes, BaseUnityPlugin,
 * PluginInfo, the log and the chainloader that loads plugin DLLs. Not the real BepInEx: it loads
 * from the folders it is given, in the order found, with no preloader and no patchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            this.Version = System.Version.Parse(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        /// Where each plugin's <GUID>.cfg is kept; the host points it at its own folder.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos.GetValueOrDefault(metadata.GUID) ?? new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            // Passes true, so a missing .cfg is written empty as soon as the plugin is made.
            // BepInEx passes false here, leaving the file to be written at the first bind.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// Writes "[Level:Source] message" lines to the console.
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Writes straight to the console. The real ManualLogSource hands each message to the
        /// registered log listeners instead.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        private static GameObject manager;

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// Loads the DLLs of the given folders and records every plugin class in them. Each plugin
        /// whose hard dependencies are all there is added to the manager object, which wakes it.
        public static void Start(params string[] folders)
        {
            List<(Type Type, PluginInfo Info)> found = new List<(Type, PluginInfo)>();
            foreach (string dll in folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.dll")))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                    {
                        BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                        if (metadata == null || !type.IsSubclassOf(typeof(BaseUnityPlugin))) continue;
                        PluginInfo info = new PluginInfo { Metadata = metadata, Location = dll };
                        PluginInfos[metadata.GUID] = info;
                        found.Add((type, info));
                    }
                }
                catch (Exception e) when (e is BadImageFormatException or ReflectionTypeLoadException or FileLoadException)
                {
                    // Not a plugin assembly.
                }
            }

            if (manager == null) manager = new GameObject("BepInEx_Manager");
            // Adds plugins in the order their DLLs and types were found, with no sorting by
            // dependency, so a plugin can wake before one it depends on. The real chainloader
            // sorts them so that dependencies load first.
            foreach ((Type type, PluginInfo info) in found)
            {
                string missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency))
                    .Select(d => d.DependencyGUID)
                    .FirstOrDefault(guid => !PluginInfos.ContainsKey(guid));
                if (missing != null)
                {
                    Log.LogError($"{info.Metadata.Name} needs {missing}, which is not installed; it is not loaded.");
                    continue;
                }
                Log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}
