using System;
using System.Collections.Generic;
using System.Globalization;

namespace CalvaRex.Common
{
    /// <summary>
    /// Usage statistics: the session starts at Init and is reported to the server at Send.
    /// Both are best effort and never throw.
    /// </summary>
    public static class Stats
    {
        private const string Url = "https://cloud.vendor.example/Home/Stats";

        private static DateTime start = DateTime.Now;

        public static void Init()
        {
            start = DateTime.Now;
        }

        /// <summary>
        /// Waits at most 2 s for the server, so closing the program is not held up.
        /// </summary>
        public static void Send()
        {
            try
            {
                InternetHelper.SendData(Url, new Dictionary<string, string>
                {
                    { "version", Drawer.Model.Version.GetVersion() },
                    { "os", Environment.OSVersion.ToString() },
                    { "minutes", ((int)(DateTime.Now - start).TotalMinutes).ToString(CultureInfo.InvariantCulture) },
                }).Wait(2000);
            }
            catch (Exception)
            {
            }
        }
    }
}
