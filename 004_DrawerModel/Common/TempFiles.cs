using System;
using System.IO;
using System.Linq;

namespace CalvaRex.Common
{
    public static class TempFiles
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Random string of letters and digits.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            lock (random)
            {
                return new string(Enumerable.Range(0, length).Select(_ => chars[random.Next(chars.Length)]).ToArray());
            }
        }

        /// <summary>
        /// A path in folder that no file has yet, ending in the extension ("dxf" or ".dxf").
        /// </summary>
        public static string GetTempFileName(string folder, string extension)
        {
            string path;
            do
            {
                path = Path.Combine(folder, "tmp" + RandomString(8) + "." + extension.TrimStart('.'));
            }
            while (File.Exists(path));
            return path;
        }
    }
}
