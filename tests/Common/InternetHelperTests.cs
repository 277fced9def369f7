/*
 * Checks that InternetHelper.SendData completes while the calling thread's synchronization context
 * never runs posted work, as when the caller blocks waiting for it. A local HttpListener on a free
 * port receives the form post on a worker task. The test waits up to 5 seconds for SendData's
 * task, then compares the body that was received.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalvaRex.Common;
using Xunit;

namespace Drawer.Tests.Common
{
    public class InternetHelperTests
    {
        /// <summary>
        /// A UI thread busy waiting (Stats.Send at exit): what is posted to it never runs.
        /// </summary>
        private class WaitingThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Dropping every callback means any continuation of SendData that resumed on the
            /// captured context would never run, so its task would never complete.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void SendDataCompletesWhileTheCallingThreadWaitsForIt()
        {
            // Port 0 lets the operating system pick a free port; the TCP listener is stopped again
            // so HttpListener can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = $"http://localhost:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var received = Task.Run(() =>
            {
                var context = listener.GetContext();
                var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return form;
            });
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WaitingThreadContext());
            try
            {
                // Wait blocks this thread under the dropping context; completing within 5000 ms
                // shows SendData's continuations do not depend on it.
                Assert.True(InternetHelper.SendData(url, new Dictionary<string, string> { { "minutes", "3" } }).Wait(5000));
            }
            finally
            {
                // Restores the previous context so later code on this thread is unaffected, even
                // if the wait fails.
                SynchronizationContext.SetSynchronizationContext(previous);
                listener.Close();
            }
            // The dictionary is posted as a URL-encoded form, so one pair arrives as "minutes=3".
            Assert.Equal("minutes=3", received.Result);
        }
    }
}
