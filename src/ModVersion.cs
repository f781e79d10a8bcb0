/*
 * Holds the version strings used by the plugin attribute and the load message.
 */
namespace ModList
{
    // ModList's own version strings.
    internal static class ModVersion
    {
        public const string Value = "1.0.0";    // SemVer: MAJOR.MINOR.PATCH
        public const string Numeric = "1.0.0";  // A.B.C, no qualifier
    }
}
