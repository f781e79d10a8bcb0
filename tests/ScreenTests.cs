/*
 * Checks the installed mods screen, opened from the start and pause menus: its rows, where Back
 * leads, and how its scroll list is laid out.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Rows sort by name ignoring case. The orphan shows Not loaded, the disabled plugin shows
    /// Disabled, tags in a name are kept, and only Zeta Settings has a Config button.
    /// </summary>
    private const string Rows = "Mod List\nInstalled Mods (6)\n"
        + "beta plain  v0.1.0\ntests.plain\n"
        + "Delta Orphan  v1.0.0  Not loaded\ntests.orphan\n"
        + "Epsilon <b>Bold</b>  v1.0.0\ntests.tagged\n"
        + "Gamma Off  v3.0.0  Disabled\ntests.off\n"
        + "Mod List  v1.0.0\ntalvitor.modlist\n"
        + "Zeta Settings  v1.4.2\ntests.settings\n[2] Config\n[3] Scrollbar\n[4] Back\n";

    [Fact]
    public void ModsShowsARowPerPluginAndBackReturnsToTheMenu()
    {
        string list = Session.Use(Session.Start(), "Mods");
        Assert.Contains(Rows, list);

        string menu = Session.Use(list, "Back");
        Assert.Contains("[2] Play", menu);
        Assert.Contains(Rows, Session.Use(menu, "Mods"));
    }

    [Fact]
    public void FromThePauseMenuBackReturnsThere()
    {
        string list = Session.Use(Session.Use(Session.Start(), "Play"), "Mods");
        Assert.Contains(Rows, list);
        Assert.Contains("Paused\n[2] Resume", Session.Use(list, "Back"));
    }

    [Fact]
    public void TheListIsWidenedAndItsScrollbarPinnedToTheCanvasEdge()
    {
        Session.Use(Session.Start(), "Mods");

        ScrollRect scroll = Assert.Single(Object.FindObjectsByType<ScrollRect>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
        Vector3[] corners = new Vector3[4];
        ((RectTransform)scroll.verticalScrollbar.transform).GetWorldCorners(corners);
        // The list is 1920 × 0.85 = 1632 units wide. The scrollbar's top-right corner, corners[2],
        // sits at 930, which is 30 units in from the right edge of a 1920-wide canvas centred on
        // zero.
        Assert.Equal(1920f * 0.85f, ((RectTransform)scroll.transform.parent).rect.width, 2);
        Assert.Equal(960f - 30f, corners[2].x, 2);
    }
}
