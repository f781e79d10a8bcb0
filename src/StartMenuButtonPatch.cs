using HarmonyLib;

namespace ModList
{
    // Adds the Mods button to the start menu
    [HarmonyPatch(typeof(StartMenuUGUI), "RegisterCallbacks")]
    internal static class StartMenuButtonPatch
    {
        /// <summary>
        /// Runs after the game's own RegisterCallbacks has returned.
        /// </summary>
        private static void Postfix(StartMenuUGUI __instance)
        {
            ModsButtonInjector.Inject(ModsButtonInjector.StartMenuProgressField, __instance);
        }
    }

    // Adds the Mods button to the pause menu
    [HarmonyPatch(typeof(PauseScreenUGui), "RegisterCallbacks")]
    internal static class PauseMenuButtonPatch
    {
        /// <summary>
        /// Like the start menu, but passes the pause menu's field.
        /// </summary>
        private static void Postfix(PauseScreenUGui __instance)
        {
            ModsButtonInjector.Inject(ModsButtonInjector.PauseMenuProgressField, __instance);
        }
    }
}
