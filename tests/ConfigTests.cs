/*
 * Drives the settings sample's config view through Session by clicking or typing into printed
 * controls, then reads its .cfg file to see what was written. Most tests reach the view by
 * clicking Mods and then Config from a fresh start print. Entry values carry over between tests in
 * the same file, so a test that changes a value first clicks Reset beside it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConfigTests
{
    private static string OpenConfig() => Session.Use(Session.Use(Session.Start(), "Mods"), "Config");

    [Fact]
    public void ConfigShowsTheSettingsAndWritesAChangeAtOnce()
    {
        // Resetting first makes Enabled true whatever an earlier test left, so the [x] click is
        // known to turn it off.
        string config = Session.Use(OpenConfig(), "Reset", "Enabled");
        Assert.Contains("Zeta Settings Settings\nChanges are written to the .cfg file right away.", config);

        string changed = Session.Use(config, "[x]", "Enabled");
        Assert.Contains("Enabled = false", Session.Cfg);
        Session.Use(changed, "Reset", "Enabled");
        Assert.Contains("Enabled = true", Session.Cfg);
    }

    [Fact]
    public void SectionsKeepFileOrderAndTagsOrderHideAndLockEntries()
    {
        string config = OpenConfig();

        string[] labels = { "General", "First", "Enabled", "Mode", "Parts", "Colour", "Name", "Build", "Numbers", "Offset", "Speed" };
        // Only lines equal to a label are kept, so Depth drops out. The expected order puts First
        // at the head of General although it is bound later, in line with its Order value.
        Assert.Equal(labels, config.Split('\n').Where(labels.Contains));
        Assert.DoesNotContain("Secret", config);
        // Build is ReadOnly, so its value is printed as a disabled control between its description
        // and the next section.
        Assert.Contains("Build\nFixed  Default: abc\n[14] \"abc\" (disabled)\nNumbers", config);
    }

    [Fact]
    public void ChoicesCycleAndWrapRound()
    {
        string config = Session.Use(Session.Use(OpenConfig(), "Reset", "Mode"), "Reset", "Colour");

        // After the reset Mode reads Normal, and each click moves one step: Normal goes to Hard,
        // then Hard wraps round to Easy.
        config = Session.Use(Session.Use(config, "Normal", "Mode"), "Hard", "Mode");
        Assert.Contains("Mode = Easy", Session.Cfg);
        foreach (string colour in new[] { "red", "green", "blue" })
            config = Session.Use(config, colour, "Colour");
        Assert.Contains("Colour = red", Session.Cfg);
        // A combinable enum is typed rather than cycled.
        Session.Use(config, "\"Head\"", "Parts", "Head, Arms");
        Assert.Contains("Parts = Head, Arms", Session.Cfg);
    }

    [Fact]
    public void RangedNumbersRefuseKeysOutOfReachAndClampOnSubmit()
    {
        string config = Session.Use(OpenConfig(), "Reset", "Offset");

        // Offset's range is -10 to 20; the test expects typed -15 to leave -10 in the file and
        // typed 2x5 to leave 2.
        config = Session.Use(config, "\"0\"", "Offset", "-15");
        Assert.Contains("Offset = -10", Session.Cfg);
        config = Session.Use(config, "\"-10\"", "Offset", "2x5");
        Assert.Contains("Offset = 2", Session.Cfg);
        // Depth's range lies below zero, so "-1" stands on the way to "-12".
        config = Session.Use(config, "\"-15\"", "Depth", "-12");
        Assert.Contains("Depth = -12", Session.Cfg);
        // Speed's range does not go below zero, so its minus sign is refused.
        Session.Use(config, "\"1.5\"", "Speed", "-3");
        Assert.Contains("Speed = 3", Session.Cfg);
        // Puts Speed back to 1.5, because this test finds Speed by its "1.5" label and the .cfg
        // file outlives the test.
        Session.Use(OpenConfig(), "Reset", "Speed");
    }

    [Fact]
    public void WithoutASettingsCheckboxABoolIsAFalseTrueButton()
    {
        Session.Start();
        // Removing every Toggle, inactive ones included, takes away the checkbox a bool would
        // otherwise use.
        foreach (Toggle toggle in Object.FindObjectsByType<Toggle>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            Object.DestroyImmediate(toggle.gameObject);

        string config = Session.Use(Session.Use(Host.Print(), "Mods"), "Config");
        // Without a checkbox, Enabled shows a button labelled with its value; after Reset it reads
        // true, and one click writes false.
        Session.Use(Session.Use(config, "Reset", "Enabled"), "true", "Enabled");
        Assert.Contains("Enabled = false", Session.Cfg);
    }

    [Fact]
    public void BackInAConfigViewReturnsToTheListAndInTheListLeavesIt()
    {
        OpenConfig();

        string list = Host.Run("back");
        Assert.Contains("Installed Mods (6)", list);
        Assert.Contains("[2] Play", Host.Run("back"));
    }

    [Fact]
    public void AfterTheSceneIsRebuiltTheGamesOwnBackRuns()
    {
        OpenConfig();
        // Starting again rebuilds the scene after a config view was open, and Back in the game's
        // own Settings must still reach the start menu.
        string settings = Session.Use(Session.Start(), "Settings");

        Assert.Contains("[2] Play", Session.Use(settings, "Back"));
    }
}
