/*
 * Tests Tracker's HTTP requests against a TcpListener on loopback. ServeOnce is started before
 * each Tracker call: it accepts one connection, reads the request line, skips the headers, answers
 * with a given status and an empty body, and returns the request line so the test can parse its
 * path and query. The result's status code is asserted after the call returns, which shows the
 * tracker reports the response it got. The last test stops the listener, so there is nothing to
 * connect to.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using MideRia.Tools;
using Xunit;

namespace Security.Tests
{
    public class TrackerTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Port 0 lets the OS pick a free port; NewTracker reads the real one from LocalEndpoint
        /// after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public TrackerTests()
        {
            listener.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>Answers one HTTP request on 127.0.0.1 with the status given; yields its request line.</summary>
        private Task<string> ServeOnce(string status)
        {
            return Task.Run(async () =>
            {
                using TcpClient client = await listener.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = await reader.ReadLineAsync();
                // Reads header lines until the blank line that ends them; null at end of stream
                // also ends the loop.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                // Content-Length 0 and Connection: close tell the client there is no body to wait
                // for.
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return requestLine;
            });
        }

        private Tracker NewTracker()
        {
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            // The 15 and the 1920, 1080 come back in the query as idsite=15 and res=1920x1080.
            return new Tracker(url, "v1.2.3", "5f0c9f9e-1d2b-4c3a-9e8f-0a1b2c3d4e5f", null, 15, "MideRia", 1920, 1080);
        }

        [Fact]
        public async Task SendEvent_SendsTrackingRequestForTheEvent()
        {
            Task<string> served = ServeOnce("204 No Content");
            TrackerResult result = NewTracker().SendEvent("Partial Rewrite", "3", "1", 1);

            string[] parts = (await served.WaitAsync(Wait)).Split(' ');
            Assert.Equal("GET", parts[0]);
            // The request line is "GET <target> HTTP/1.1"; the target is a path with a query, so a
            // scheme and host are put in front to build an absolute Uri.
            Uri uri = new Uri("http://127.0.0.1" + parts[1]);
            Assert.Equal("/matomo.php", uri.AbsolutePath);
            var query = HttpUtility.ParseQueryString(uri.Query);
            Assert.Equal("15", query["idsite"]);
            Assert.Equal("1", query["rec"]);
            Assert.Equal("Partial Rewrite", query["e_c"]);
            Assert.Equal("3", query["e_a"]);
            Assert.Equal("1", query["e_n"]);
            Assert.Equal("1", query["e_v"]);
            Assert.Equal("1920x1080", query["res"]);
            // _id must be exactly 16 lowercase hex digits.
            Assert.Matches("^[0-9a-f]{16}$", query["_id"]);
            Assert.Equal(TrackerExcptionType.Success, result.ExcptionType);
            Assert.Equal(204, result.StatusCode);
        }

        [Fact]
        public async Task SendCustomOperation_ServerErrorIsReportedAsWebException()
        {
            Task<string> served = ServeOnce("500 Internal Server Error");
            TrackerResult result = NewTracker().SendCustomOperation("OCR/en/To_App");

            string requestLine = await served.WaitAsync(Wait);
            var query = HttpUtility.ParseQueryString(new Uri("http://127.0.0.1" + requestLine.Split(' ')[1]).Query);
            Assert.Equal("OCR/en/To_App", query["action_name"]);
            // A 500 answer counts as a WebException, with the status code still reported.
            Assert.Equal(TrackerExcptionType.WebException, result.ExcptionType);
            Assert.Equal(500, result.StatusCode);
        }

        [Fact]
        public void SendEvent_NoServerListeningIsReportedAsSocketException()
        {
            Tracker tracker = NewTracker();
            // The tracker already holds this port in its URL; with the listener stopped,
            // connecting fails and the result reports a SocketException.
            listener.Stop();

            TrackerResult result = tracker.SendEvent("c", "a", "n", 1);

            Assert.Equal(TrackerExcptionType.SocketException, result.ExcptionType);
        }
    }
}
