/*
 * Checks what loading and the menu patches do: the load log line, the set of patched methods, the
 * credits list opened from the version label, the vanilla-compatible check, and the Mods button in
 * the start and pause menus. Tests read either the printed scene or the log that Session captures.
 */
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ModList;
using Xunit;

public class MenuTests
{
    [Fact]
    public void LoadingLogsTheLoadLineAndAppliesEveryPatch()
    {
        Session.Start();

        Assert.Contains("[Info:Mod List] Loaded talvitor_mod-list v1.0.0.", Session.Log.ToString());
        // Four patched methods are expected, two of them named RegisterCallbacks; the names are
        // sorted so that patch order does not matter.
        Assert.Equal(
            new[] { "CloseCurrentUIScreen", "RegisterCallbacks", "RegisterCallbacks", "Start" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
    }

    [Fact]
    public void VersionNumberListsThePluginsAndAnyButtonHidesThem()
    {
        string list = Session.Use(Session.Start(), "v0.9.1");

        // Sorted ignoring case; the orphan has no instance and is found through its location.
        Assert.Contains("Mod List\nThe Team\n"
            + "beta plain, 0.1.0, (Vanilla Compatible)\nDelta Orphan, 1.0.0, (Vanilla Compatible)\n"
            + "Epsilon Bold, 1.0.0, (Vanilla Compatible)\nGamma Off, 3.0.0, (Vanilla Compatible)\n"
            + "Mod List, 1.0.0\nZeta Settings, 1.4.2, (Vanilla Compatible)\n", list);
        // The credits replace the menu, so none of its buttons are printed.
        Assert.DoesNotContain("Play", list);

        string menu = Session.Use(list, "Back");
        Assert.Contains("Play", menu);
        Assert.DoesNotContain("The Team", menu);
        // The list must open again after Back has closed it.
        Assert.Contains("Mod List, 1.0.0\n", Session.Use(menu, "v0.9.1"));
    }

    [Fact]
    public void OnlyTheExactKeyWithTheValueTrueFlagsAnAssembly()
    {
        // A lower-case key and the value yes must both fail; the flagged case comes from the test
        // assembly's own attribute.
        Assert.False(InstalledMods.IsVanillaCompatible(Emit("vanillacompatible", "true")));
        Assert.False(InstalledMods.IsVanillaCompatible(Emit("VanillaCompatible", "yes")));
    }

    [Fact]
    public void StartAndPauseMenusEachGetOneModsButtonAfterProgress()
    {
        string start = Session.Start();
        // Mods takes slot 4 and pushes Settings to 5, and the pause menu reached through Play must
        // match.
        Assert.Contains("[3] Progress\n[4] Mods\n[5] Settings\n", start);
        Assert.Contains("[3] Progress\n[4] Mods\n[5] Settings\n", Session.Use(start, "Play"));
    }

    [Fact]
    public void AMenuWithoutProgressIsLeftAsItIs()
    {
        Session.Start();
        UnityEngine.GameObject go = new UnityEngine.GameObject("Menu");
        // Deactivating the object before AddComponent keeps Unity from running the component's
        // Awake, so the new menu has no Progress button.
        go.SetActive(false);
        StartMenuUGUI menu = go.AddComponent<StartMenuUGUI>();

        ModsButtonInjector.Inject(ModsButtonInjector.StartMenuProgressField, menu);

        Assert.Contains("[Warning:Mod List] StartMenuUGUI has no Progress button", Session.Log.ToString());
        // Removed so that later scene searches do not find this menu.
        UnityEngine.Object.DestroyImmediate(go);
    }

    /// <summary>
    /// Builds an in-memory assembly that carries one AssemblyMetadataAttribute with the given key
    /// and value.
    /// </summary>
    private static Assembly Emit(string key, string value)
    {
        ConstructorInfo metadata = typeof(AssemblyMetadataAttribute).GetConstructor(new[] { typeof(string), typeof(string) });
        return AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Flagged"), AssemblyBuilderAccess.Run,
            new[] { new CustomAttributeBuilder(metadata, new object[] { key, value }) });
    }
}
