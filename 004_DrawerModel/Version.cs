/*
 * Reads the model assembly's version once, when the type is first used, and formats it as
 * Major.Minor for the commercial version and Major.Minor.Build for GetVersion; Revision is never
 * shown.
 */
using System.Reflection;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// The program's version, taken from the model assembly.
    /// </summary>
    public static class Version
    {
        private static readonly System.Version assemblyVersion = typeof(Version).Assembly.GetName().Version;

        public static int Major => assemblyVersion.Major;

        public static string CommercialVersion => $"{assemblyVersion.Major}.{assemblyVersion.Minor}";

        public static string GetVersion()
        {
            return $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}";
        }
    }
}
