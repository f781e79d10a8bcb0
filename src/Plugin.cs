/*
 * Plugin entry point. On load it stores the logger that the other classes write to. It then
 * applies each Harmony patch class in this assembly on its own, logging any failure so that one
 * bad patch does not stop the rest.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ModList
{
    /// Adds a list of the installed mods to the main menu, opened by clicking the version
    /// number, which stays on screen. Loads after the VanillaCompatible plugin when it is
    /// present; the dependency is optional.
    [BepInPlugin(Guid, Name, ModVersion.Numeric)]
    [BepInDependency("talvitor.vanillacompatible", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        // This plugin's identity.
        public const string Guid = "talvitor.modlist";
        public const string Name = "Mod List";
        public const string ModName = "talvitor_mod-list";
        public const string Version = ModVersion.Value;

        internal static ManualLogSource Log;

        private void Awake()
        {
            // Assigned before patching, because the patch code and ModListMenu log through
            // Plugin.Log.
            Log = Logger;
            // The mod list screen and the config editor keep the logger for themselves.
            ModListScreen.Initialize(Log, null);
            var harmony = new Harmony(Guid);
            foreach (var type in typeof(Plugin).Assembly.GetTypes())
            {
                // Only types carrying HarmonyPatch directly are patched; inherited attributes are
                // not checked.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0)
                    continue;
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception e) { Log.LogError($"Failed to apply {type.Name}: {e.Message}"); }
            }
            Log.LogInfo($"Loaded {ModName} v{Version}.");
        }
    }
}
