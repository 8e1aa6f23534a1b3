/*
 * Pins the identity of this API and of the single game build it targets, and matches a reported
 * version and assembly hash against that build.
 */
namespace Obberix.RealmApi
{
    /// <summary>Contrato de runtime validado.</summary>
    public static class ApiIdentity
    {
        public const string Guid = "com.obberix.realmapi";
        public const string Name = "RealmApi";
        public const string Version = "0.1.0";
        public const int SteamAppId = 1330000;
        public const string GameVersion = "1.3.1";
        public const string SteamBuildId = "25240684";
        public const string AssemblySha256 = "8bb4a7c512da20770a81dfac0347e9a68a8c0eff736f4566c52a66923b37855a";

        /// <summary>
        /// The version compares ordinally and the hash ignores case, so upper-case hex passes; null
        /// input returns false.
        /// </summary>
        public static bool Matches(string version, string sha256) =>
            string.Equals(version, GameVersion, System.StringComparison.Ordinal) &&
            string.Equals(sha256, AssemblySha256, System.StringComparison.OrdinalIgnoreCase);
    }
}
