/*
 * Exercises PipeServer end to end by running its StartAsync loop on a background task and talking
 * to it over a real named-pipe client, one JSON object per line in each direction. The constructor
 * connects the client, and each test first reads the Ready event the server writes before anything
 * else. Lines the server writes are read with ReadLine. Messages the server parses from client
 * lines come out of its MessageReceived event into a blocking collection and are taken with
 * NextMessage. Dispose closes the client before stopping the server, then waits a bounded time for
 * the loop task.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using MideRia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Drives PipeServer through a real client on the pipe WpsGoConnectBridge. Off Windows the
    /// pipe is a socket file under the temp folder, so the tests move it to a folder of their own
    /// to keep parallel test runs on this machine apart.
    /// </summary>
    public class PipeServerTests : IDisposable
    {
        /// <summary>
        /// One timeout bounds the connect, every line read, every message wait and the shutdown
        /// wait, so a hung server fails a test within ten seconds instead of stalling the run.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly PipeServer server = new PipeServer();
        private readonly BlockingCollection<PipeMessage> received = new BlockingCollection<PipeMessage>();
        private readonly Task serverTask;
        private readonly NamedPipeClientStream client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        static PipeServerTests()
        {
            if (!OperatingSystem.IsWindows())
            {
                // The "N" format gives 32 hex digits with no dashes, so each test process gets its
                // own folder; the static constructor runs before any instance, so TMPDIR is set
                // before the first server or client works out the socket path.
                var dir = Path.Combine(Path.GetTempPath(), "pipe-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("TMPDIR", dir);
            }
        }

        public PipeServerTests()
        {
            // Subscribing before the server starts means no message parsed from the client can be
            // raised before the collection is listening.
            server.MessageReceived += (s, m) => received.Add(m);
            // The task is not awaited here, so the server keeps serving while the constructor
            // connects and the tests run.
            serverTask = Task.Run(server.StartAsync);
            client = new NamedPipeClientStream(".", "WpsGoConnectBridge", PipeDirection.InOut, PipeOptions.Asynchronous);
            // Blocks for up to 10000 ms and throws if the server is not listening by then, which
            // fails the test at construction.
            client.Connect((int)Wait.TotalMilliseconds);
            reader = new StreamReader(client);
            // AutoFlush pushes each WriteLine onto the pipe at once; without it a line could sit
            // in the writer's buffer and the server would never see it.
            writer = new StreamWriter(client) { AutoFlush = true };
        }

        public void Dispose()
        {
            client.Dispose();
            server.Stop();
            serverTask.Wait(Wait);
        }

        private string ReadLine()
        {
            // If no full line arrives within Wait, the token cancels ReadLineAsync and it throws,
            // so a missing line fails the test instead of blocking it.
            using var cts = new CancellationTokenSource(Wait);
            return reader.ReadLineAsync(cts.Token).AsTask().GetAwaiter().GetResult();
        }

        private PipeMessage NextMessage()
        {
            // TryTake returns false once Wait passes with nothing queued, and the assert then
            // fails with the given text.
            Assert.True(received.TryTake(out var msg, Wait), "no MessageReceived");
            return msg;
        }

        [Fact]
        public void ClientGetsReadyFirstAndSetLanguageRaisesMessageReceived()
        {
            Assert.Equal("{\"Event\":\"Ready\"}", ReadLine());

            writer.WriteLine("{\"Action\":\"SetLanguage\",\"Data\":{\"Language\":\"en\"}}");

            var msg = NextMessage();
            Assert.Equal("SetLanguage", msg.Action);
            Assert.Equal("en", (string)msg.Data["Language"]);
        }

        [Fact]
        public void SendAsyncWritesOneJsonLinePerMessage()
        {
            Assert.Equal("{\"Event\":\"Ready\"}", ReadLine());

            // The second payload holds a newline, so the line framing only holds if the server
            // escapes it inside the JSON; reading exactly two lines and getting "a\nb" back from
            // the second proves it.
            server.SendAsync(PipeMessage.CreateEvent("Battery", new { percentage = 80 })).Wait(Wait);
            server.SendAsync(PipeMessage.CreateEvent("Scan", new { text = "a\nb" })).Wait(Wait);

            var first = JObject.Parse(ReadLine());
            var second = JObject.Parse(ReadLine());
            Assert.Equal("Battery", (string)first["Event"]);
            Assert.Equal(80, (int)first["Data"]["percentage"]);
            Assert.Equal("Scan", (string)second["Event"]);
            Assert.Equal("a\nb", (string)second["Data"]["text"]);
        }

        [Fact]
        public void MalformedLineIsSkippedAndConnectionStays()
        {
            Assert.Equal("{\"Event\":\"Ready\"}", ReadLine());

            // The broken line goes first: if it raised an event or dropped the connection,
            // Shutdown would not be the next message, or the collection would not be empty, or the
            // client would no longer be connected.
            writer.WriteLine("{not json");
            writer.WriteLine("{\"Action\":\"Shutdown\"}");

            Assert.Equal("Shutdown", NextMessage().Action);
            Assert.Empty(received);
            Assert.True(client.IsConnected);
        }
    }
}
