using System.Diagnostics;
using System.IO;

namespace CalvaRex.Versioning
{
    /// <summary>
    /// Started by the program at each exit. Given -restart, it starts the program again, with
    /// -restart, once the old process has ended; otherwise there is nothing to apply and it ends.
    /// </summary>
    public static class Diff
    {
        private const string ProgramName = "TorreVex";

        public static void Main(string[] args)
        {
            if (args.Length == 0 || args[0] != "-restart")
            {
                return;
            }
            foreach (var process in Process.GetProcessesByName(ProgramName))
            {
                process.WaitForExit();
            }
            var folder = Path.GetDirectoryName(typeof(Diff).Assembly.Location);
            Process.Start(Path.Combine(folder, ProgramName + ".exe"), "-restart");
        }
    }
}
