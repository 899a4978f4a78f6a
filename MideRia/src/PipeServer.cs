using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MideRia
{
    /// <summary>
    /// JSON message sent over named pipe
    /// </summary>
    class PipeMessage
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Action { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Event { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JObject Data { get; set; }

        /// <summary>
        /// Create an event message
        /// </summary>
        public static PipeMessage CreateEvent(string eventName, object data = null)
        {
            var msg = new PipeMessage { Event = eventName };
            if (data != null)
            {
                msg.Data = JObject.FromObject(data);
            }
            return msg;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static PipeMessage FromJson(string json)
        {
            return JsonConvert.DeserializeObject<PipeMessage>(json);
        }
    }

    /// <summary>
    /// Named Pipe Server exchanging line-delimited JSON messages with a single client.
    /// </summary>
    class PipeServer
    {
        /// <summary>
        /// Created with a limit of one instance, so only one client is served at a time and the
        /// client must open this exact name.
        /// </summary>
        private const string PipeName = "WpsGoConnectBridge";

        private NamedPipeServerStream serverStream;
        private StreamReader reader;
        private StreamWriter writer;
        private bool isRunning;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Fires when a client connects to the pipe
        /// </summary>
        public event EventHandler ClientConnected;

        /// <summary>
        /// Fires when a message is received from the client
        /// </summary>
        public event EventHandler<PipeMessage> MessageReceived;

        /// <summary>
        /// Start the pipe server. Runs the accept loop in an async task.
        /// </summary>
        public async Task StartAsync()
        {
            isRunning = true;
            while (isRunning)
            {
                try
                {
                    // A fresh stream is built on each pass because the finally block disposes the
                    // previous one. The returned task completes only after Stop.
                    serverStream = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                    await serverStream.WaitForConnectionAsync();

                    // Reader and writer exist only while a client is connected; until then
                    // SendAsync does nothing.
                    reader = new StreamReader(serverStream);
                    writer = new StreamWriter(serverStream) { AutoFlush = true };

                    // Handlers run on this loop before Ready is sent, so a slow handler delays
                    // Ready and all reading.
                    ClientConnected?.Invoke(this, EventArgs.Empty);

                    // Send ready notification after client connects
                    await SendAsync(PipeMessage.CreateEvent("Ready"));

                    // Read loop
                    while (isRunning && serverStream.IsConnected)
                    {
                        string line;
                        try
                        {
                            line = await reader.ReadLineAsync();
                        }
                        catch (IOException)
                        {
                            // Pipe broken
                            break;
                        }

                        if (line == null)
                        {
                            // EOF
                            break;
                        }

                        PipeMessage msg;
                        try
                        {
                            // A malformed line is skipped and the connection kept. A literal
                            // "null" line also yields no message.
                            msg = PipeMessage.FromJson(line);
                        }
                        catch
                        {
                            continue;
                        }

                        if (msg != null)
                        {
                            // The next line is not read until the handlers return.
                            MessageReceived?.Invoke(this, msg);
                        }
                    }
                }
                catch (IOException)
                {
                    // Connection broken, retry
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // Stream was disposed, exit
                    if (!isRunning) break;
                    // Any disposal other than the one caused by Stop restarts the accept loop.
                    continue;
                }
                finally
                {
                    CleanupConnection();
                }
            }
        }

        /// <summary>
        /// Send a message to the connected client
        /// </summary>
        public async Task SendAsync(PipeMessage message)
        {
            if (message == null) return;

            // Serializes writes so concurrent sends cannot interleave lines. Send failures are
            // swallowed, so the caller cannot tell a message was lost.
            await sendLock.WaitAsync();
            try
            {
                // Read once, since CleanupConnection may clear the field on another thread.
                var currentWriter = writer;
                if (currentWriter != null)
                {
                    await currentWriter.WriteLineAsync(message.ToJson());
                }
            }
            catch (IOException)
            {
                // Ignore send failures on broken pipe
            }
            catch (ObjectDisposedException)
            {
                // Ignore if already disposed
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Stop the pipe server
        /// </summary>
        public void Stop()
        {
            // Cleared before disposing, so the accept loop's ObjectDisposedException handler exits
            // instead of retrying.
            isRunning = false;
            CleanupConnection();
        }

        /// <summary>
        /// Disposing the reader also closes the pipe stream it wraps, so the later disposes are
        /// guarded separately.
        /// </summary>
        private void CleanupConnection()
        {
            try { reader?.Dispose(); } catch { }
            try { writer?.Dispose(); } catch { }
            try { serverStream?.Dispose(); } catch { }
            reader = null;
            writer = null;
            serverStream = null;
        }
    }
}
