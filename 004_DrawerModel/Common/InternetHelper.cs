using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CalvaRex.Common
{
    public static class InternetHelper
    {
        /// <summary>
        /// POSTs the bytes to url and returns the reply body; the caller disposes it.
        /// </summary>
        public static Stream HttpUploadFile(byte[] body, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return request.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// POSTs the form (url-encoded) and returns the reply text. It goes on off the calling
        /// thread, so a UI thread may wait for it (Stats.Send at exit).
        /// </summary>
        public static async Task<string> SendData(string url, Dictionary<string, string> form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
            using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
            {
                await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            }
            using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// True when the url answers within 3 s, whatever its status.
        /// </summary>
        public static bool IsOnline(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 3000;
                request.GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                e.Response?.Close();
                return e.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the url in the default browser; false when that fails.
        /// </summary>
        public static bool OpenUrlInBrowser(string url)
        {
            try
            {
                Process.Start(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
