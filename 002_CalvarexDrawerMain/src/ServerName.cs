/*
 * Chooses the licence server's base URL once per run. It downloads a server list, keeps the
 * built-in entry if that fails, and returns the first entry answering HTTP 200 within 1.5 seconds,
 * or the first entry if none does.
 */
using System;
using System.IO;
using System.Net;

namespace Calvarex.Drawer.Main
{
    public static class ServerName
    {
        private static string[] serverList = new string[]{
                "https://cloud.vendor.example/",
            };
        private static string serverName;

        static ServerName()
        {
            // These settings apply to every later ServicePointManager request in the process: TLS
            // 1.2 only and a very high connection limit.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public static string Url
        {
            // Cached after the first probe, so later reads make no network calls.
            get { return serverName ?? (serverName = GetServerName()); }
        }

        private static string GetServerName()
        {
            try
            {
                WebRequest request = WebRequest.Create(@"https://www.vendor.example/TTBV1/serverList.txt");
                request.Timeout = 1500;
                using (var response = request.GetResponse())
                using (var dataStream = response.GetResponseStream())
                using (var reader = new StreamReader(dataStream))
                {
                    // At most ten parts are kept, with the tenth holding any remaining text. Empty
                    // pieces from CR LF pairs are dropped.
                    string[] list = reader.ReadToEnd().Split(new[] { '\n', '\r' }, 10, StringSplitOptions.RemoveEmptyEntries);
                    if (list.Length > 0)
                        serverList = list;
                }
            }
            catch { }

            foreach (string name in serverList)
            {
                HttpWebResponse response = null;
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(name);
                    request.Timeout = 1500;
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch { }
                using (response)
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                        return name;
            }
            return serverList[0];
        }
    }
}
