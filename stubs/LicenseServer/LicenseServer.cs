// Stand-in for the vendor's licence server that PPAIJRReg's Reg posts to (POST /Register/PPRManage.dll).
// It serves HTTP on 127.0.0.1 only, decodes each request body with PPMisc.EasyDecodeEx_Bin, records the
// lines it read and ALWAYS refuses: "ng:-4" for a serial it was told is registered by another machine,
// "ng:-21" for any other register, "ng" for a query. It never writes an accepting reply.
// Start: dotnet run --project stubs/LicenseServer -- <port> [taken serial ...]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PPAIJRReg;

namespace LicenseServerStub
{
    public sealed class LicenseServer : IDisposable
    {
        // Copy of the placeholder Reg.cs holds as its (private) EZ key.
        public const string PlaceholderEzKey = "YOUR_EZDECODE_KEY";

        private readonly HttpListener _listener = new HttpListener();
        private readonly PPMisc _misc = new PPMisc();
        private readonly byte[] _key;

        /// <summary>Serials to answer as registered by another machine (ng:-4).</summary>
        public ConcurrentDictionary<string, bool> TakenSerials { get; } = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Each decoded request: its key:value lines (cmd, snid, hwid, ...).</summary>
        public ConcurrentQueue<Dictionary<string, string>> Received { get; } = new ConcurrentQueue<Dictionary<string, string>>();
        /// <summary>The URL to give Reg (Reg.ServerUrl or PPAIJRREG_SERVER_URL).</summary>
        public string Url { get; }

        public LicenseServer(int port = 0, string ezKey = PlaceholderEzKey)
        {
            if (port == 0) port = FreePort();
            _key = PPMisc.DefaultEncoding.GetBytes(ezKey);
            Url = $"http://127.0.0.1:{port}/Register/PPRManage.dll";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; } // listener stopped
                try { Answer(ctx); }
                catch (Exception) { ctx.Response.Abort(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath != "/Register/PPRManage.dll")
            {
                ctx.Response.StatusCode = 404;
                ctx.Response.Close();
                return;
            }
            var body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            byte[] plain = _misc.EasyDecodeEx_Bin(body.ToArray(), _key);
            if (plain == null)
            {
                ctx.Response.StatusCode = 400;
                ctx.Response.Close();
                return;
            }
            var lines = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(plain).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) lines[line.Substring(0, colon)] = line.Substring(colon + 1);
            }
            Received.Enqueue(lines);

            lines.TryGetValue(Reg.PPREG_INFO_CMD, out string cmd);
            lines.TryGetValue(Reg.PPREG_INFO_SNID, out string snid);
            string reply = cmd != Reg.PPREG_CMD_REGISTER ? "ng"
                : snid != null && TakenSerials.ContainsKey(snid) ? "ng:-4" : "ng:-21";
            ctx.Response.Close(Encoding.ASCII.GetBytes(reply), false);
        }

        public void Dispose() => _listener.Close();

        public static void Main(string[] args)
        {
            var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            for (int i = 1; i < args.Length; i++) server.TakenSerials[args[i]] = true;
            Console.WriteLine($"Licence server stand-in (always refuses) at {server.Url}");
            Console.WriteLine($"Point Reg at it: PPAIJRREG_SERVER_URL={server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
