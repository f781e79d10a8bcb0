using HarmonyLib;

namespace ModList
{
    [HarmonyPatch(typeof(UIManager), "CloseCurrentUIScreen")]
    internal static class CloseCurrentUIScreenPatch
    {
        // Returning false stops Close from also hiding the Mods screen
        private static bool Prefix()
        {
            // The game's own close runs only when TryGoBack returns false.
            return !ModListScreen.TryGoBack();
        }
    }
}
