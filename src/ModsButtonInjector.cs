/*
 * Adds a Mods button to the start and pause menus. The Progress button is copied, so the new button
 * keeps the menu's own style, and placed right after it; its click opens the mod list screen.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ModList
{
    /// Puts a Mods button after a menu's Progress button.
    internal static class ModsButtonInjector
    {
        /// <summary>
        /// The two menus' Progress button fields, looked up by name once. A missing one is null,
        /// and Inject then leaves that menu alone.
        /// </summary>
        internal static readonly FieldInfo StartMenuProgressField = typeof(StartMenuUGUI).GetField(
            "progressButton", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        internal static readonly FieldInfo PauseMenuProgressField = typeof(PauseScreenUGui).GetField(
            "progressButton", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        internal static void Inject(FieldInfo progressField, UIScreenUGUI menu)
        {
            Button progress = progressField?.GetValue(menu) as Button;
            if (progress == null)
            {
                Plugin.Log.LogWarning($"{menu.GetType().Name} has no Progress button; the Mods button isn't added there.");
                return;
            }

            GameObject copy = Object.Instantiate(progress.gameObject, progress.transform.parent);
            copy.name = "ModsButton";
            copy.transform.SetSiblingIndex(progress.transform.GetSiblingIndex() + 1);
            // Without this the game's localisation would write "Progress" back over the label.
            ModListScreen.StripComponents(copy);

            TMP_Text label = copy.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = "Mods";

            // A fresh event, so the copy does not also do what Progress does.
            Button button = copy.GetComponent<Button>();
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(ModListScreen.Open);
        }
    }
}
