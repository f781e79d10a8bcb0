/*
 * Shared harness for the tests. A static constructor sends console output to Log and loads the
 * plugins once per process from a temporary folder through Host. Start prints a freshly built
 * scene, Use finds a numbered control in a print and clicks or types into it, and Cfg reads the
 * settings sample's file back. The sample plugins and enums below give the mod list and the config
 * view something to show.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using Xunit;

// The plugins' state is static and Harmony patches once per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Flags every sample plugin below; ModList's own assembly stays unflagged.
[assembly: AssemblyMetadata("VanillaCompatible", "True")]

/// Loads the plugins once, through the host as a player starts it; each test builds the scene anew.
internal static class Session
{
    internal static readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// A new temporary folder is created for each run, so no .cfg from an earlier run is found.
    /// </summary>
    private static readonly string Dir = Directory.CreateTempSubdirectory("modlist").FullName;

    static Session()
    {
        // Redirected before loading so that the load line lands in Log.
        Console.SetOut(Log);
        Host.Load(Dir);
    }

    internal static string Start() => Host.Start();

    /// <summary>
    /// BepInEx names the file after the plugin GUID, here tests.settings.
    /// </summary>
    internal static string Cfg => File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", "tests.settings.cfg"));

    /// Clicks, or types into, the first control shown as label after the line holding after.
    internal static string Use(string print, string label, string after = "", string typed = null)
    {
        // An empty after matches at 0, so the whole print is searched; a non-empty after must
        // occur in print.
        string rest = print[print.IndexOf(after, StringComparison.Ordinal)..];
        // Matches a whole line such as [14] "abc" (disabled) and captures its number, so disabled
        // controls are found as well.
        Match control = Regex.Match(rest, @"^\[(\d+)\] " + Regex.Escape(label) + "( \\(disabled\\))?$", RegexOptions.Multiline);
        Assert.True(control.Success, $"No {label} after {after} in\n{print}");
        return Host.Run(typed == null ? $"click {control.Groups[1].Value}" : $"type {control.Groups[1].Value} {typed}");
    }
}

/// <summary>
/// Carries the Browsable, ReadOnly and Order values that the settings sample attaches to its
/// entries.
/// </summary>
public sealed class ConfigurationManagerAttributes
{
    public bool? Browsable;
    public bool? ReadOnly;
    public int? Order;
}

public enum Mode { Easy, Normal, Hard }

[Flags]
public enum Parts { None = 0, Head = 1, Arms = 2 }

[BepInPlugin("tests.settings", "Zeta Settings", "1.4.2")]
public class SettingsPlugin : BaseUnityPlugin
{
    private void Awake()
    {
        // First's Order, Secret's Browsable false and Build's ReadOnly exercise ordering, hiding
        // and locking. Depth's range lies wholly below zero, and Speed's range stays above it.
        Config.Bind("General", "Enabled", true, "Turns it on");
        Config.Bind("General", "Mode", Mode.Normal, "Difficulty");
        Config.Bind("General", "Parts", Parts.Head, "Shown parts");
        Config.Bind("General", "Colour", "red", new ConfigDescription("Paint", new AcceptableValueList<string>("red", "green", "blue")));
        Config.Bind("Numbers", "Offset", 0, new ConfigDescription("Shift", new AcceptableValueRange<int>(-10, 20)));
        Config.Bind("Numbers", "Speed", 1.5f, new ConfigDescription("How fast", new AcceptableValueRange<float>(0.5f, 4f)));
        Config.Bind("Numbers", "Depth", -15, new ConfigDescription("How deep", new AcceptableValueRange<int>(-20, -10)));
        Config.Bind("General", "Name", "Bob", "A name");
        Config.Bind("General", "First", 0, new ConfigDescription("On top", null, new ConfigurationManagerAttributes { Order = 5 }));
        Config.Bind("General", "Secret", 42, new ConfigDescription("Hidden", null, new ConfigurationManagerAttributes { Browsable = false }));
        Config.Bind("General", "Build", "abc", new ConfigDescription("Fixed", null, new ConfigurationManagerAttributes { ReadOnly = true }));
    }
}

[BepInPlugin("tests.plain", "beta plain", "0.1.0")]
public class PlainPlugin : BaseUnityPlugin
{
}

[BepInPlugin("tests.off", "Gamma Off", "3.0.0")]
public class DisabledPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Turning itself off in Awake is what the list shows as Disabled.
    /// </summary>
    private void Awake() => enabled = false;
}

/// <summary>
/// Depends on a GUID that no plugin has, so it ends up not loaded and without an instance.
/// </summary>
[BepInPlugin("tests.orphan", "Delta Orphan", "1.0.0")]
[BepInDependency("tests.missing")]
public class OrphanPlugin : BaseUnityPlugin
{
}

[BepInPlugin("tests.tagged", "Epsilon <b>Bold</b>", "1.0.0")]
public class TaggedPlugin : BaseUnityPlugin
{
}
