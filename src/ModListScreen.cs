using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ModList;

/// <summary>
/// Shows the installed mods on a copy of the credits screen.
///
/// The copy keeps the credits screen's chrome and back button. Its Credits title
/// is renamed Mod List and the credits text is swapped for one row per mod, with a
/// Config button where that mod has settings. Rows are cloned from templates made
/// out of the credits screen's own text and back button, so they keep the game's
/// style.
///
/// The copy is built once, on first use, and reused afterwards.
/// </summary>
internal static class ModListScreen
{
    private const string ScreenName = "ModListScreen";
    private const string ScreenTitle = "Mod List";
    private const string HeadingText = "Installed Mods";
    private const float RowSpacing = 18f;
    private const float WidthFraction = 0.85f;
    private const float ScrollbarMargin = 30f;
    private const int ContentPadding = 40;

    private const BindingFlags Flags =
        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;

    private const string DumpHint = "";

    private static ManualLogSource log;
    private static ConfigEntry<bool> dumpHierarchy;

    // Latches once the clone is unusable, so a broken installation fails quietly.
    private static bool buildFailed;

    // True while the config view shows, so the game's back action can return to
    // the list instead of leaving the screen.
    private static bool inConfig;

    // The canvas width the panel was last widened for, so the resize does not
    // repeat while the window is being dragged.
    private static float appliedCanvasWidth;

    private static CreditsScreenUGUI screen;
    private static RectTransform panelRoot;
    private static RectTransform content;
    private static ScrollRect scroll;

    /// <summary>
    /// Stores the logger and the dump setting, and warns when the game members the
    /// mod list needs were not found.
    /// </summary>
    internal static void Initialize(ManualLogSource logger, ConfigEntry<bool> dump)
    {
        log = logger;
        dumpHierarchy = dump;
        ConfigEditor.Initialize(logger);

        // Only a warning here, since Open repeats the check before every use.
        if (RootTransformField is null || AllScreensField is null || ShowMethod is null)
        {
            log.LogWarning(
                "UIManager or UIScreenUGUI members were not found, the mod list cannot open.");
        }
    }

    /// <summary>
    /// Opens the mod list through the UI manager's two argument Show, building the
    /// screen first if needed.
    /// </summary>
    internal static void Open()
    {
        bool unavailable = Main.UIManager == null
            || RootTransformField is null
            || AllScreensField is null
            || ShowMethod is null;

        if (unavailable)
        {
            log.LogWarning("The UI manager is not ready, the mod list cannot open.");
            return;
        }

        // Built lazily, on the first use.
        if (screen == null && !Build())
        {
            return;
        }

        // Registered and widened on every open, since the pool can lose entries and the canvas can
        // change size between opens.
        Register();
        Widen(panelRoot, scroll);
        ShowList(false);

        // Called through reflection with the screen and true, matching the overload ShowMethod
        // looks up.
        ShowMethod.Invoke(Main.UIManager, new object[] { screen, true });
    }

    /// <summary>
    /// Returns from a config view to the mod list. Only consumes the back action
    /// while the list is actually the current screen.
    /// </summary>
    internal static bool TryGoBack()
    {
        // Nothing clears inConfig when the screen is left. The current screen check below is what
        // keeps this from acting on other screens.
        if (!inConfig || screen == null || Main.UIManager == null || CurrentScreenField is null)
        {
            return false;
        }

        if (CurrentScreenField.GetValue(Main.UIManager) is not UIScreenUGUI current
            || current != screen)
        {
            return false;
        }

        ShowList(true);
        return true;
    }

    [Conditional("DEBUG")]
    private static void DumpIfEnabled(Transform root)
    {
    }

    /// <summary>
    /// Instantiates the credits clone once and configures it.
    ///
    /// Failures are logged and the screen is disabled for the session rather than
    /// thrown.
    /// </summary>
    private static bool Build()
    {
        if (buildFailed)
        {
            return false;
        }

        // Cleared so the first Widen after a build always resizes the new copy.
        appliedCanvasWidth = 0f;

        CreditsScreenUGUI original = FindSource();

        if (original == null)
        {
            return Fail("The credits screen was not found.");
        }

        // The root panel of the credits screen.
        RectTransform source = RootTransformField.GetValue(original) as RectTransform;

        if (source == null)
        {
            return Fail("The credits screen has no root panel.");
        }

        // Build under an inactive holder, so Awake does not run while the copy is
        // being set up.
        GameObject holder = new GameObject("ModListHolder", typeof(RectTransform));
        holder.SetActive(false);

        // Declared outside the try so the catch can destroy them once they have left the holder.
        GameObject screenObject = null;
        GameObject panelObject = null;

        try
        {
            // Clone the whole original GameObject, so its components stay wired
            // to each other.
            screenObject = UnityEngine.Object.Instantiate(original.gameObject, holder.transform);
            screenObject.name = ScreenName;

            CreditsScreenUGUI cloneScreen = screenObject.GetComponent<CreditsScreenUGUI>();

            // When the root panel lies inside the screen, the clone already has its
            // own copy. Otherwise the panel is cloned separately and the clone's
            // fields are pointed at the copied panel.
            RectTransform panel;

            if (source.IsChildOf(original.transform))
            {
                // Instantiate redirects references that stay inside the copied hierarchy, so this
                // field already points into the clone.
                panel = RootTransformField.GetValue(cloneScreen) as RectTransform;
            }
            else
            {
                panelObject = UnityEngine.Object.Instantiate(source.gameObject, holder.transform);
                panelObject.name = "ModListScreenPanel";
                panel = (RectTransform)panelObject.transform;

                // The separate panel copy lies outside the clone's hierarchy, so Instantiate left
                // the clone's fields pointing at the original panel. Remap redirects them.
                Remap(cloneScreen, source, panel);
                RootTransformField.SetValue(cloneScreen, panel);
            }

            // A panel that is the screen object itself is rejected, since hiding the panel later
            // in the build would hide the whole screen.
            if (panel == null || panel.gameObject == screenObject)
            {
                return Fail("The credits screen layout is not supported.");
            }

            ScrollRect creditsScroll = panel.GetComponentInChildren<ScrollRect>(true);

            if (creditsScroll == null || creditsScroll.content == null)
            {
                return Fail("The credits panel has no scroll view to reuse.");
            }

            Button backButton = BackButtonField is not null
                ? BackButtonField.GetValue(cloneScreen) as Button
                : null;

            if (backButton == null)
            {
                return Fail("The credits screen has no Back button to copy the style from.");
            }

            // The entry text and the back button of the clone are copied, keeping
            // the game's own typography and style.
            TMP_Text[] sourceTexts = creditsScroll.content.GetComponentsInChildren<TMP_Text>(true);

            if (sourceTexts.Length == 0)
            {
                return Fail("The credits scroll view has no text to copy the style from.");
            }

            // Sorted ascending by font size, so the last entry is the largest text and the middle
            // one is the median. With five texts these are index 4 and index 2. With one text both
            // templates copy it.
            Array.Sort(sourceTexts, (a, b) => a.fontSize.CompareTo(b.fontSize));

            // Cloned as standalone templates and configured once, then copied per
            // row.
            GameObject textTemplate = CreateTemplate(sourceTexts[sourceTexts.Length - 1].gameObject, screenObject.transform);
            GameObject subTextTemplate = CreateTemplate(sourceTexts[sourceTexts.Length / 2].gameObject, screenObject.transform);
            GameObject buttonTemplate = CreateTemplate(backButton.gameObject, screenObject.transform);

            GameObject toggleTemplate = null;
            Toggle onOffCheckbox = FindSettingsToggle();

            if (onOffCheckbox != null)
            {
                toggleTemplate = CreateTemplate(onOffCheckbox.gameObject, screenObject.transform);
            }
            else
            {
                log.LogWarning(
                    "The settings menu checkbox was not found, on/off settings will use a button instead.");
            }

            RectTransform rows = creditsScroll.content;

            ClearChildren(rows);
            ConfigureLayout(rows);
            Retitle(panel, rows);

            foreach (CanvasGroup group in panel.GetComponents<CanvasGroup>())
            {
                UnityEngine.Object.DestroyImmediate(group);
            }

            panel.gameObject.SetActive(false);

            if (panelObject != null)
            {
                // The copies go right after the original panel and screen in sibling order.
                panelObject.transform.SetParent(source.transform.parent, false);
                panelObject.transform.SetSiblingIndex(source.transform.GetSiblingIndex() + 1);
            }

            // Only after every change is the copy moved beside the original and activated, so its
            // Awake sees the finished setup. On any earlier return the copy is still under the
            // holder and is destroyed with it.
            screenObject.transform.SetParent(original.transform.parent, false);
            screenObject.transform.SetSiblingIndex(original.transform.GetSiblingIndex() + 1);
            screenObject.SetActive(true);

            panel.gameObject.SetActive(false);

            Widen(panel, creditsScroll);

            CanvasGroup panelGroup = panel.GetComponent<CanvasGroup>();

            if (panelGroup != null)
            {
                panelGroup.alpha = 0f;
                panelGroup.interactable = false;
                panelGroup.blocksRaycasts = false;
            }

            UiFactory.Bind(rows, textTemplate, subTextTemplate, buttonTemplate, toggleTemplate);

            screen = cloneScreen;
            panelRoot = panel;
            scroll = creditsScroll;
            content = rows;

            log.LogDebug("Built the mod list screen");
            return true;
        }
        catch (Exception ex)
        {
            buildFailed = true;
            log.LogError(ex);

            if (screenObject != null)
            {
                // By now the copy may already have left the holder, so it is destroyed on its own.
                UnityEngine.Object.Destroy(screenObject);
            }

            if (panelObject != null)
            {
                UnityEngine.Object.Destroy(panelObject);
            }

            return false;
        }
        finally
        {
            // Always destroy the holder, so no failed attempt leaves a screen behind.
            UnityEngine.Object.Destroy(holder);
        }
    }

    /// <summary>
    /// Points the clone's member fields at the corresponding clone objects, found
    /// by child indices, for anything the clone does not already reference.
    /// </summary>
    private static void Remap(
        CreditsScreenUGUI cloneScreen, Transform sourceRoot, Transform cloneRoot)
    {
        foreach (Type type in new[] { typeof(UIScreenUGUI), typeof(UIMenuScreenUGUI), typeof(CreditsScreenUGUI) })
        {
            // DeclaredOnly visits each field once, at the class that declares it, across the three
            // levels.
            foreach (FieldInfo field in type.GetFields(Flags | BindingFlags.DeclaredOnly))
            {
                if (typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    Component current = field.GetValue(cloneScreen) as Component;
                    Component replacement = MapComponent(current, field.FieldType, sourceRoot, cloneRoot);

                    if (replacement != null)
                    {
                        field.SetValue(cloneScreen, replacement);
                    }

                    continue;
                }

                if (field.FieldType == typeof(List<Selectable>)
                    && field.GetValue(cloneScreen) is List<Selectable> selectables)
                {
                    // A new list is built and stored. Entries that cannot be mapped stay as they
                    // were.
                    List<Selectable> replaced = new List<Selectable>();

                    foreach (Selectable selectable in selectables)
                    {
                        Selectable replacement = MapComponent(
                                selectable, typeof(Selectable), sourceRoot, cloneRoot) as Selectable;

                        replaced.Add(replacement != null ? replacement : selectable);
                    }

                    field.SetValue(cloneScreen, replaced);
                }
            }
        }
    }

    /// <summary>
    /// Finds the clone of an original component by its path down from the original
    /// screen root, the clone having the same child indices.
    /// </summary>
    private static Component MapComponent(
        Component original, Type type, Transform sourceRoot, Transform cloneRoot)
    {
        // Components outside the source panel give null, so their field keeps the value
        // Instantiate gave it.
        if (original == null || !original.transform.IsChildOf(sourceRoot))
        {
            return null;
        }

        List<int> path = new List<int>();

        // Sibling indices are gathered from the leaf upward and replayed in reverse below. A
        // component at child 2, then child 0 under the root, gives the path [0, 2], and the walk
        // takes GetChild(2), then GetChild(0). A component on sourceRoot itself gives an empty
        // path, so the clone root is used.
        for (Transform current = original.transform; current != sourceRoot; current = current.parent)
        {
            path.Add(current.GetSiblingIndex());
        }

        Transform cloned = cloneRoot;

        for (int i = path.Count - 1; i >= 0; i--)
        {
            // This relies on the copy having exactly the source's hierarchy. A different child
            // count makes GetChild throw, and Build catches that.
            cloned = cloned.GetChild(path[i]);
        }

        return cloned.GetComponent(type);
    }

    /// <summary>
    /// Logs the failure, disables the screen and returns false, for the Build exits.
    /// </summary>
    private static bool Fail(string message)
    {
        buildFailed = true;
        log.LogWarning(message + " The mod list is disabled until the game restarts.");

        return false;
    }

    /// <summary>
    /// The credits screen to clone: any one that is not the mod list itself.
    /// </summary>
    private static CreditsScreenUGUI FindSource()
    {
        foreach (CreditsScreenUGUI candidate in UnityEngine.Object.FindObjectsByType<CreditsScreenUGUI>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Skips the mod list's own copy, so a later build never clones it.
            if (candidate.gameObject.name != ScreenName)
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds a settings panel checkbox to clone, looking each known field up by
    /// reflection per instance so nothing needs compile time resolution.
    /// </summary>
    private static Toggle FindSettingsToggle()
    {
        foreach (SettingsMenuUGUI candidate in UnityEngine.Object.FindObjectsByType<SettingsMenuUGUI>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            foreach (string fieldName in SettingsToggleFields)
            {
                FieldInfo field = typeof(SettingsMenuUGUI).GetField(
                    fieldName, Flags);

                // The second check uses Unity's null, which also treats a destroyed toggle as
                // missing.
                if (field?.GetValue(candidate) is Toggle toggle && toggle != null)
                {
                    return toggle;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Makes a hidden template to clone rows from: parented under the screen being
    /// built, its Localize/Typewriter behaviours and its own layout elements and
    /// size fitters removed.
    /// </summary>
    private static GameObject CreateTemplate(GameObject source, Transform parent)
    {
        GameObject template = UnityEngine.Object.Instantiate(source, parent);
        template.name = "ModListRowTemplate";
        template.SetActive(false);

        StripComponents(template);

        // The list's vertical layout alone decides each row's size.
        foreach (LayoutElement layout in template.GetComponents<LayoutElement>())
        {
            UnityEngine.Object.DestroyImmediate(layout);
        }

        foreach (ContentSizeFitter fitter in template.GetComponents<ContentSizeFitter>())
        {
            UnityEngine.Object.DestroyImmediate(fitter);
        }

        return template;
    }

    /// <summary>
    /// Removes the game's Localize/Typewriter behaviours, so they do not overwrite
    /// the text written into the copy.
    /// </summary>
    internal static void StripComponents(GameObject target)
    {
        foreach (MonoBehaviour component in target.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // A missing script shows up as a null component.
            if (component == null)
            {
                continue;
            }

            string typeName = component.GetType().Name;

            // Matched by type name, so no compile time reference to those types is needed.
            if (typeName == "LocalizeStringEvent" || typeName.Contains("Typewriter"))
            {
                UnityEngine.Object.DestroyImmediate(component);
            }
        }
    }

    /// <summary>
    /// Removes every child of the panel content, so nothing of the source list
    /// shows through.
    /// </summary>
    private static void ClearChildren(RectTransform target)
    {
        // Reverse order keeps the remaining indices valid while each child is removed at once.
        for (int i = target.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(target.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Resizes the scroll view and its parent to a fixed share of the canvas width,
    /// keeping their left edges (and vertical position) in place, and pins the
    /// scrollbar to the right edge of the canvas.
    /// </summary>
    private static void Widen(RectTransform panel, ScrollRect scrollRect)
    {
        Canvas canvas = panel.GetComponentInParent<Canvas>(true);
        RectTransform canvasRect = canvas != null
            ? canvas.rootCanvas.transform as RectTransform
            : null;

        if (canvasRect == null)
        {
            return;
        }

        float canvasWidth = canvasRect.rect.width;

        // Skipped while the canvas width is unchanged, so repeated opens do not widen again.
        if (Mathf.Approximately(canvasWidth, appliedCanvasWidth))
        {
            return;
        }

        float target = canvasWidth * WidthFraction;

        if (target <= 0f)
        {
            return;
        }

        // Stored only once a positive target exists, so a canvas of zero width is tried again on
        // the next open.
        appliedCanvasWidth = canvasWidth;

        // How much wider the viewport is than its parent, kept under the wider
        // parent.
        RectTransform viewport = (RectTransform)scrollRect.transform;
        RectTransform viewportParent = viewport.parent as RectTransform;

        // Measured before the parent is resized, so the viewport keeps its original overhang. With
        // a parent of 800 and a viewport of 820 the overhang is 20. On a 1920 wide canvas the
        // parent then becomes 1632 and the viewport 1652.
        float viewportWidening = viewportParent != null
            ? viewport.rect.width - viewportParent.rect.width
            : 0f;

        if (viewportParent != null)
        {
            Resize(viewportParent, target);
        }

        Resize(viewport, target + viewportWidening);

        Scrollbar scrollbar = scrollRect.verticalScrollbar;
        RectTransform scrollbarRect = scrollbar != null
            ? scrollbar.transform as RectTransform
            : null;

        if (scrollbarRect != null)
        {
            // With the pivot on the right edge, the scrollbar's position refers to its right side.
            scrollbarRect.pivot = new Vector2(1f, scrollbarRect.pivot.y);

            ScrollbarPinner pinner = scrollbarRect.GetComponent<ScrollbarPinner>();

            // Added once and reused on later widens. Only the canvas and the margin are refreshed.
            if (pinner == null)
            {
                pinner = scrollbarRect.gameObject.AddComponent<ScrollbarPinner>();
            }

            pinner.CanvasRect = canvasRect;
            pinner.Margin = ScrollbarMargin;
        }
    }

    /// <summary>
    /// Resizes a panel to the target width, keeping its left edge in place (only
    /// the right edge moves), returning the width it grew by.
    /// </summary>
    private static float Resize(RectTransform target, float width)
    {
        float before = target.rect.width;

        // The left edge, measured from the pivot by pivot.x times the width. With pivot 0.5, width
        // 400 and position 100 this is -100. Widening to 600 then sets the position to 200, so
        // only the right edge moves.
        float leftEdge = target.anchoredPosition.x - target.pivot.x * before;

        target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

        target.anchoredPosition = new Vector2(
            leftEdge + target.pivot.x * width, target.anchoredPosition.y);

        return width - before;
    }

    /// <summary>
    /// Anchors the content to the top of the scroll view and gives it a vertical
    /// layout plus a height fitter, so the rows size themselves to the game's font
    /// metrics.
    /// </summary>
    private static void ConfigureLayout(RectTransform target)
    {
        // Top-stretched anchors with a top pivot: the content spans the viewport width and grows
        // downward as the fitter sets its height.
        target.anchorMin = new Vector2(0f, 1f);
        target.anchorMax = new Vector2(1f, 1f);
        target.pivot = new Vector2(0.5f, 1f);
        target.sizeDelta = new Vector2(0f, target.sizeDelta.y);
        target.anchoredPosition = Vector2.zero;

        // Keep only a vertical layout group on the content.
        foreach (LayoutGroup existing in target.GetComponents<LayoutGroup>())
        {
            if (existing is not VerticalLayoutGroup)
            {
                UnityEngine.Object.DestroyImmediate(existing);
            }
        }

        VerticalLayoutGroup layout = target.GetComponent<VerticalLayoutGroup>();

        if (layout == null)
        {
            layout = target.gameObject.AddComponent<VerticalLayoutGroup>();
        }

        layout.padding = new RectOffset(ContentPadding, ContentPadding, ContentPadding, ContentPadding);
        layout.spacing = RowSpacing;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        ContentSizeFitter fitter = target.GetComponent<ContentSizeFitter>();

        if (fitter == null)
        {
            fitter = target.gameObject.AddComponent<ContentSizeFitter>();
        }

        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        // Width follows the anchors and height follows the rows' preferred sizes, which gives the
        // scroll view its range.
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    /// <summary>
    /// Renames the title to Mod List. The title is the first label mentioning
    /// credits outside the list and any button, or else the largest such label.
    /// </summary>
    private static void Retitle(RectTransform screenRoot, RectTransform listContent)
    {
        TMP_Text credits = null;
        TMP_Text title = null;

        foreach (TMP_Text label in screenRoot.GetComponentsInChildren<TMP_Text>(true))
        {
            // Skips the rows, the hidden templates and button captions, so the back button's label
            // is never renamed.
            if (label.transform.IsChildOf(listContent)
                || label.gameObject.name == "ModListRowTemplate"
                || label.GetComponentInParent<Button>(true) != null)
            {
                continue;
            }

            // The first label mentioning credits wins. The largest font is only the fallback.
            if (credits == null && label.text.IndexOf("credit", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                credits = label;
            }

            if (title == null || label.fontSize > title.fontSize)
            {
                title = label;
            }
        }

        TMP_Text target = credits != null ? credits : title;

        if (target == null)
        {
            log.LogDebug("No title label was found on the mod list screen.");
            return;
        }

        // Stripped first, so localization does not write the old title back.
        StripComponents(target.gameObject);
        target.text = ScreenTitle;
    }

    /// <summary>
    /// Adds the mod list screen to the UI manager's screen pool if it is missing
    /// and drops any destroyed screens, so back navigation works.
    /// </summary>
    private static void Register()
    {
        if (AllScreensField.GetValue(Main.UIManager) is not List<UIScreenUGUI> screens)
        {
            return;
        }

        // Destroyed screens compare equal to null in Unity, so such entries are dropped.
        screens.RemoveAll(item => item == null);

        // Keeps repeated opens from adding the screen twice.
        if (!screens.Contains(screen))
        {
            screens.Add(screen);
        }
    }

    /// <summary>
    /// Shows the list of every loaded mod, each with a Config button where the
    /// mod has settings.
    /// </summary>
    private static void ShowList(bool focus)
    {
        inConfig = false;
        DiscardChildren(content);

        // Copied into a list so sorting leaves the chainloader's dictionary alone. The order is by
        // name, ignoring case.
        List<PluginInfo> plugins = new List<PluginInfo>(Chainloader.PluginInfos.Values);
        plugins.Sort((a, b) => string.Compare(a.Metadata.Name, b.Metadata.Name, StringComparison.OrdinalIgnoreCase));

        UiFactory.AddText(true, "Installed Mods (" + plugins.Count + ")");

        foreach (PluginInfo info in plugins)
        {
            string name = Describe(info);
            // Only mods with at least one entry get a Config button.
            int entries = ConfigEditor.CountEntries(info);

            if (entries > 0)
            {
                Button configure = UiFactory.CreateSmallButton("Config", () => ShowConfig(info, true));
                UiFactory.AddEntryRow(name, new[] { configure.gameObject });

                continue;
            }

            UiFactory.AddEntryRow(name, Array.Empty<GameObject>());
        }

        FinishView(focus);
    }

    /// <summary>
    /// Shows the configuration of a single plugin.
    /// </summary>
    private static void ShowConfig(PluginInfo info, bool focus)
    {
        inConfig = true;
        DiscardChildren(content);

        UiFactory.AddText(true, UiFactory.Plain(info.Metadata.Name) + " Settings");
        ConfigEditor.Populate(info);

        FinishView(focus);
    }

    /// <summary>
    /// Snaps back to the top and, when asked, selects the first button, so key and
    /// pad input carries on in the new view.
    /// </summary>
    private static void FinishView(bool focus)
    {
        // StopMovement drops leftover scroll inertia, and a normalized position of 1 is the top.
        scroll.StopMovement();
        scroll.verticalNormalizedPosition = 1f;

        if (!focus || EventSystem.current == null)
        {
            return;
        }

        // Inactive children are skipped. Rows just discarded by DiscardChildren stay present until
        // frame end, and this way they are never selected.
        Button first = content.GetComponentInChildren<Button>(false);

        if (first != null)
        {
            EventSystem.current.SetSelectedGameObject(first.gameObject);
        }
    }

    /// <summary>
    /// Deactivates, then destroys every child of the panel content: destruction is
    /// deferred to frame end, so deactivating keeps the old rows out of the layout
    /// in the meantime.
    /// </summary>
    private static void DiscardChildren(RectTransform target)
    {
        for (int i = target.childCount - 1; i >= 0; i--)
        {
            GameObject child = target.GetChild(i).gameObject;

            child.SetActive(false);
            UnityEngine.Object.Destroy(child);
        }
    }

    /// <summary>
    /// One mod rendered as rich text for a row: its name, version, a marker when it
    /// is not running, and its GUID.
    /// </summary>
    private static string Describe(PluginInfo info)
    {
        // A missing version leaves just the v. alpha=#99 dims the version and GUID, and alpha=#FF
        // restores full opacity.
        string text = "<b>" + UiFactory.Plain(info.Metadata.Name) + "</b>  <alpha=#99>v"
            + info.Metadata.Version?.ToString() + "<alpha=#FF>";

        // No instance means the plugin never loaded. A present but disabled behaviour is marked
        // separately.
        if (info.Instance == null)
        {
            text += "  <color=#FF6B6B>Not loaded</color>";
        }
        else if (!info.Instance.enabled)
        {
            text += "  <color=#FF6B6B>Disabled</color>";
        }

        return text + "\n<size=70%><alpha=#99>" + UiFactory.Plain(info.Metadata.GUID) + "<alpha=#FF></size>";
    }

    /// <summary>
    /// Looked up once by name at type initialization. A missing member leaves null, and Open then
    /// refuses to run.
    /// </summary>
    private static readonly FieldInfo RootTransformField = typeof(UIScreenUGUI).GetField(
        "rootTransform", Flags);

    private static readonly FieldInfo CurrentScreenField = typeof(UIManager).GetField(
        "currentScreen", Flags);

    private static readonly FieldInfo AllScreensField = typeof(UIManager).GetField(
        "allScreens", Flags);

    private static readonly FieldInfo BackButtonField = typeof(CreditsScreenUGUI).GetField(
        "m_BackButton", Flags);

    // The settings panel's checkboxes, in the order tried, to clone for on/off
    // settings.
    private static readonly string[] SettingsToggleFields = { "toggleFullscreen", "toggleCameraMotion", "toggleFastMode", "toggleShowTutorialsAgain" };

    // The plain two argument Show.
    private static readonly MethodInfo ShowMethod = typeof(UIManager).GetMethod(
        "Show",
        Flags,
        null,
        new[] { typeof(UIScreenUGUI), typeof(bool) },
        null);
}
