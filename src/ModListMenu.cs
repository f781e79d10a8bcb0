/*
 * Adds the mod-list screen to the main menu. On each MenuManager Start, Attach finds the Credits
 * panel, clones it into a hidden panel and makes the version label a button. The static fields
 * then keep that menu, the clone, its body text and its scroll content for later clicks. A click
 * runs Show, which refills the body from InstalledMods, hides the menu buttons, brings the clone
 * to the front and sizes its scroll content. Any button inside the clone runs Hide, which undoes
 * that.
 */
using System;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ModList
{
    /// The mod list, opened from the main menu by clicking the version number. A copy of
    /// the Credits panel: the main menu buttons are hidden while the list is up, and any
    /// button on the panel restores them. The version text is kept and made clickable.
    internal static class ModListMenu
    {
        private const string PanelName = "ModList_ModsPanel";
        private const string CreditsPanelName = "CreditsPanel";
        private const string CreditsTextName = "CreditsText";

        /// <summary>
        /// These fields are shared by every method and overwritten by each Attach, so only the most
        /// recent menu's panel is used.
        /// </summary>
        private static MenuManager menu;
        private static GameObject panel;
        private static TMP_Text body;
        private static RectTransform content;
        /// <summary>
        /// Set only when Show itself hid the menu buttons, so Hide turns them back on only if they
        /// were visible before.
        /// </summary>
        private static bool hidMenuButtons;
        /// <summary>
        /// Static and never reset, so the diagnostic log runs once per game session rather than
        /// once per menu.
        /// </summary>
        private static bool loggedText;

        /// <summary>
        /// Runs on every main-menu Start and does nothing in the init scene or when there is no
        /// version label. Clearing panel before the search means a failed lookup leaves Show doing
        /// nothing instead of opening a panel left from an earlier menu.
        /// </summary>
        public static void Attach(MenuManager mm)
        {
            if (mm == null || mm.isInitScene || mm.versionNumberText == null)
                return;

            menu = mm;
            panel = null;
            hidMenuButtons = false;

            GameObject credits = FindCreditsPanel(mm);
            if (credits == null)
            {
                Plugin.Log.LogWarning("Could not find the main menu's Credits panel; the mod list isn't available.");
                return;
            }
            panel = BuildPanel(credits);
            MakeVersionClickable(mm.versionNumberText);
            Plugin.Log.LogInfo("Click the main menu's version number to see the mod list.");
        }

        /// Instantiate a copy of the Credits panel (same template, title bar, scroll view,
        /// Back button) with its text filled by the mod list instead.
        private static GameObject BuildPanel(GameObject credits)
        {
            // Parented beside the original so it shares the Credits panel's canvas and layout; it
            // stays hidden until Show.
            GameObject p = UnityEngine.Object.Instantiate(credits, credits.transform.parent);
            p.name = PanelName;
            p.SetActive(false);

            // The true argument includes inactive children, since parts of the copied panel may be
            // switched off.
            TMP_Text[] texts = p.GetComponentsInChildren<TMP_Text>(true);
            // The body is the CreditsText field, or failing that the longest text; the
            // header is the text reading "Credits".
            body = texts.FirstOrDefault(t => t.name == CreditsTextName)
                ?? texts.OrderByDescending(t => t.text == null ? 0 : t.text.Length).FirstOrDefault();
            // The body is excluded so that a fallback body whose text reads "Credits" is not
            // renamed as the header.
            TMP_Text header = texts.FirstOrDefault(t =>
                t != body && t.text != null && t.text.Trim().Equals("Credits", StringComparison.OrdinalIgnoreCase));
            if (header != null) header.text = "Mod List";
            if (body != null) body.text = "";

            // If the body is not inside a ScrollRect, content stays null and FitContent does
            // nothing.
            ScrollRect sr = body != null ? body.GetComponentInParent<ScrollRect>(true) : null;
            content = sr != null ? sr.content : null;

            // Any button on the panel ends the same way: back to the main menu.
            foreach (Button b in p.GetComponentsInChildren<Button>(true))
                b.onClick.AddListener(Hide);

            return p;
        }

        private static void Show()
        {
            // Null when Attach found no Credits panel or has not run.
            if (panel == null) return;

            if (body != null)
            {
                // Rebuilt on every open.
                body.text = string.Join("\n", InstalledMods.Lines());
                // If the text component is off the panel shows an empty box, so make sure
                // it and every parent up to the panel are on.
                if (!body.enabled)
                {
                    Plugin.Log.LogInfo("Credits text component was disabled; enabling it in the Mods panel.");
                    body.enabled = true;
                }
                // Walks up from the body and stops before the panel, so only the objects between
                // them are switched on; the panel itself is activated further down.
                for (Transform t = body.transform; t != null && t != panel.transform; t = t.parent)
                    if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
            }

            // The buttons are hidden only if they are showing now, and hidMenuButtons records this
            // for Hide.
            if (menu.menuButtons != null && menu.menuButtons.activeSelf)
            {
                menu.menuButtons.SetActive(false);
                hidMenuButtons = true;
            }

            // Draw last, so it sits above the rest of the menu.
            panel.transform.SetAsLastSibling();
            panel.SetActive(true);
            // An error from the sound is swallowed so it cannot stop the panel from opening.
            try { menu.PlayConfirmSFX(); } catch { }

            // Runs after the text is set and the panel is active, so the measurement uses the new
            // list.
            FitContent();
            // Don't leave a menu button selected under the panel.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            if (!loggedText)
            {
                loggedText = true;
                LogText();
            }
        }

        private static void Hide()
        {
            if (panel != null) panel.SetActive(false);
            if (hidMenuButtons && menu != null && menu.menuButtons != null)
                menu.menuButtons.SetActive(true);
            // Cleared so a second Hide, or a Hide after a fresh Attach, cannot re-show the
            // buttons.
            hidMenuButtons = false;
        }

        /// Size the scroll content to fit the list and move it to the top. The
        /// ContentSizeFitter isn't relied on: it might not have run yet.
        private static void FitContent()
        {
            if (content == null || body == null) return;

            Canvas.ForceUpdateCanvases();
            body.ForceMeshUpdate(true);
            // Preferred height of the whole text wrapped at the body's current width, with no
            // height limit.
            float height = body.GetPreferredValues(body.text, body.rectTransform.rect.width, 0f).y;
            // How far the body sits below the top of the content. For example, a body at y = -20
            // whose text is 300 tall makes the content 20 + 300 + 8 = 328 high.
            float offset = -body.rectTransform.anchoredPosition.y;

            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Max(0f, offset + height + 8f));
            // Pins the content to its top edge; the 8-unit margin above leaves room below the last
            // line.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);

            // Start at the top of the list.
            ScrollRect sr = content.GetComponentInParent<ScrollRect>(true);
            if (sr != null) sr.verticalNormalizedPosition = 1f;
        }

        private static GameObject FindCreditsPanel(MenuManager mm)
        {
            // Looks first among the siblings of the menu buttons, where the Credits panel would
            // sit.
            Transform parent = mm.menuButtons != null ? mm.menuButtons.transform.parent : null;
            if (parent != null)
                foreach (Transform t in parent)
                    if (t.name == CreditsPanelName) return t.gameObject;

            Canvas root = mm.versionNumberText.canvas != null ? mm.versionNumberText.canvas.rootCanvas : null;
            // Falls back to a search at any depth, including inactive objects, under the version
            // label's root canvas, or under the MenuManager if it has no canvas. Returns null if
            // both searches fail.
            Transform under = root != null ? root.transform : mm.transform;
            return under.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == CreditsPanelName)?.gameObject;
        }

        /// Keep the version text visible and give it a Button (no container around it, so
        /// just the text is clickable).
        private static void MakeVersionClickable(TextMeshProUGUI version)
        {
            GameObject go = version.gameObject;
            version.raycastTarget = true;
            // Reuses a Button already on the label instead of adding a second one.
            Button b = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            b.targetGraphic = version;
            b.transition = Selectable.Transition.ColorTint;
            ColorBlock c = b.colors;
            c.normalColor = Color.white;
            // Hovering dims the label to 60% alpha and pressing to 40%. The selected colour stays
            // white so the label does not stay tinted after a click.
            c.highlightedColor = new Color(1f, 1f, 1f, 0.6f);
            c.pressedColor = new Color(1f, 1f, 1f, 0.4f);
            c.selectedColor = Color.white;
            b.colors = c;
            // No navigation, so keyboard or gamepad movement never lands on the label.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            // A fresh event drops any listeners an existing Button already had, so a click only
            // opens the list.
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(() =>
            {
                // Errors are logged here rather than passed out of the UI click handler.
                try { Show(); }
                catch (Exception e) { Plugin.Log.LogError("Opening the mod list failed: " + e); }
            });
        }

        /// <summary>
        /// Logs the body's render state once, to help diagnose a panel that opens but looks empty;
        /// any failure here only logs a warning.
        /// </summary>
        private static void LogText()
        {
            try
            {
                if (body == null) return;
                Canvas.ForceUpdateCanvases();
                Plugin.Log.LogInfo(
                    $"Mod list text: active={body.isActiveAndEnabled} chars={body.textInfo?.characterCount} " +
                    $"enabled={body.enabled} color={body.color} alpha={body.canvasRenderer.GetAlpha()} cull={body.canvasRenderer.cull} " +
                    $"material={body.materialForRendering?.name} font={body.font?.name} size={body.fontSize} " +
                    $"rect={body.rectTransform.rect} content={(content != null ? content.rect.ToString() : "none")}");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Text log failed: " + e.Message);
            }
        }
    }

    /// Build the mod list panel when the menu starts; Attach skips the init scene.
    [HarmonyPatch(typeof(MenuManager), "Start")]
    internal static class MainMenuStartPatch
    {
        /// <summary>
        /// Runs after MenuManager.Start; errors from Attach are logged instead of being passed back
        /// into the game's Start.
        /// </summary>
        private static void Postfix(MenuManager __instance)
        {
            try { ModListMenu.Attach(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Menu attach failed: " + e); }
        }
    }
}
