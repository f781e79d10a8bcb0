/*
 * Builds the text lines for the mod-list screen from the BepInEx chainloader's plugin table, one
 * per plugin and sorted by name. It finds each plugin's assembly from its live instance, or else
 * by matching the plugin's file location against the loaded assemblies. That assembly's metadata
 * decides whether the compatibility note is added. Nothing is cached, so every call rescans the
 * plugins and assemblies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

namespace ModList
{
    /// The mods to show on the mod-list screen: every plugin known to the BepInEx
    /// chainloader, listed by name and version. A plugin whose assembly declares itself
    /// <c>VanillaCompatible</c> gets a note after it.
    internal static class InstalledMods
    {
        /// The AssemblyMetadata key a plugin's assembly sets to "true" to declare compatibility.
        public const string VanillaCompatibleKey = "VanillaCompatible";

        /// <summary>
        /// Sorting ignores case. The location lookup groups assemblies first, so two assemblies
        /// with the same location keep only the first one and ToDictionary never sees a duplicate
        /// key. A plugin named Foo at version 1.2.0 gives "Foo, 1.2.0", or "Foo, 1.2.0, (Vanilla
        /// Compatible)" when its assembly is flagged.
        /// </summary>
        public static List<string> Lines()
        {
            // When a plugin has no instance, find its assembly by its location instead.
            Dictionary<string, Assembly> byLocation = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .GroupBy(SafeLocation, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            return Chainloader.PluginInfos.Values
                .OrderBy(p => p.Metadata.Name, StringComparer.OrdinalIgnoreCase)
                .Select(p =>
                {
                    string line = $"{p.Metadata.Name}, {p.Metadata.Version}";
                    Assembly assembly = AssemblyOf(p, byLocation);
                    return assembly != null && IsVanillaCompatible(assembly)
                        ? $"{line}, (Vanilla Compatible)"
                        : line;
                })
                .ToList();
        }

        private static Assembly AssemblyOf(PluginInfo plugin, Dictionary<string, Assembly> byLocation)
        {
            object instance = plugin.Instance;
            if (instance != null)
                return instance.GetType().Assembly;
            // A plugin with a null location is looked up under the empty string.
            return byLocation.TryGetValue(plugin.Location ?? "", out Assembly found) ? found : null;
        }

        /// Whether an assembly declares compatibility through its AssemblyMetadata.
        public static bool IsVanillaCompatible(Assembly assembly)
        {
            try
            {
                // The key must match exactly, but the value ignores case, so "True" counts while a
                // key spelled "vanillacompatible" does not.
                return assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Any(m =>
                    m.Key == VanillaCompatibleKey
                    && string.Equals(m.Value, "true", StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;  // don't let one odd assembly break the list
            }
        }

        private static string SafeLocation(Assembly a)
        {
            // Reading Location can throw for some assemblies; those are grouped under the empty
            // string rather than stopping the list.
            try { return a.Location ?? ""; } catch { return ""; }
        }
    }
}
